/*
 * Match modes numbered 1 to 3, so the default value 0 has no name.
 */
namespace Rebex.IO
{
	public enum FileSetMatchMode
	{
		MatchFile = 1,
		MatchDirectory,
		TraverseDirectory
	}
}
