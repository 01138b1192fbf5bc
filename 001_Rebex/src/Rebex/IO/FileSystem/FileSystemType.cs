/*
 * File system access kind, ReadOnly 1 or ReadWrite 2, with no member for 0.
 */
namespace Rebex.IO.FileSystem
{
	public enum FileSystemType
	{
		ReadOnly = 1,
		ReadWrite = 2
	}
}
