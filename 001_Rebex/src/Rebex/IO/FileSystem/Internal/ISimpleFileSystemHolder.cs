/*
 * Exposes an ISimpleFileSystem through a property.
 */
namespace Rebex.IO.FileSystem.Internal
{
	internal interface ISimpleFileSystemHolder
	{
		ISimpleFileSystem SimpleFileSystem { get; }
	}
}
