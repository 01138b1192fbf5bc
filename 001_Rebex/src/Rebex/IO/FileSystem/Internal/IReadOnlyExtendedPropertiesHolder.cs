/*
 * Exposes a read-only extended property bag.
 */
namespace Rebex.IO.FileSystem.Internal
{
	internal interface IReadOnlyExtendedPropertiesHolder
	{
		IReadOnlyExtendedProperties ExtendedProperties { get; }
	}
}
