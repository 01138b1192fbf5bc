/*
 * Traversal stages numbered 1 to 4, with no member for 0.
 */
namespace Rebex.IO
{
	public enum TraversingState
	{
		HierarchyRetrieving = 1,
		HierarchyRetrieved,
		DirectoryRetrieving,
		DirectoryRetrieved
	}
}
