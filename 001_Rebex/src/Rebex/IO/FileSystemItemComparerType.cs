/*
 * Item property used for comparison, numbered from Name at 0 to FileType at 5.
 */
namespace Rebex.IO
{
	public enum FileSystemItemComparerType
	{
		Name,
		Length,
		CreationTime,
		LastWriteTime,
		LastAccessTime,
		FileType
	}
}
