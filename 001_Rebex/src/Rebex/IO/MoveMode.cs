/*
 * Move scope: All is 0 and FilesOnly is 1.
 */
namespace Rebex.IO
{
	public enum MoveMode
	{
		All = 0,
		FilesOnly = 1
	}
}
