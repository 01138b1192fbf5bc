/*
 * Traversal choices numbered explicitly from Recursive at 0 to MatchFilesDeep at 3.
 */
namespace Rebex.IO
{
	public enum TraversalMode
	{
		Recursive = 0,
		NonRecursive = 1,
		MatchFilesShallow = 2,
		MatchFilesDeep = 3
	}
}
