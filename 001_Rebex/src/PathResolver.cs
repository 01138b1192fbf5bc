/*
 * Resolves a bare drive prefix ("C:") to the current directory on that drive.
 */
using System.IO;

internal static class PathResolver
{
	public static string ResolveDrivePath(string drive)
	{
		return Path.GetFullPath(drive);
	}
}
