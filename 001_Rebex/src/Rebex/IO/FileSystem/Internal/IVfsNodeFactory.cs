/*
 * Builds new link, file and directory nodes; each is given a name, a parent directory and a set of
 * extended properties.
 */
namespace Rebex.IO.FileSystem.Internal
{
	internal interface IVfsNodeFactory
	{
		IVfsLink MakeNewLinkNode(string name, IVfsDirectory parentNode, ExtendedProperties extendedProperties);

		IVfsFile MakeNewFileNode(string name, IVfsDirectory parentNode, ExtendedProperties extendedProperties);

		IVfsDirectory MakeNewDirectoryNode(string name, IVfsDirectory parentNode, ExtendedProperties extendedProperties);
	}
}
