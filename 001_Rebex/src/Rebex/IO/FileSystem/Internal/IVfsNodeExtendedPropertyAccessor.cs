/*
 * Adds a property setter that takes an IVfsNode and returns an IVfsNode.
 */
namespace Rebex.IO.FileSystem.Internal
{
	internal interface IVfsNodeExtendedPropertyAccessor : IExtendedPropertyAccessor
	{
		IVfsNode SetPropertyValue<T>(IVfsNode node, string key, T value);
	}
}
