/*
 * Delete progress stages numbered 1 to 5, so the default value 0 has no name.
 */
namespace Rebex.IO
{
	public enum DeleteProgressState
	{
		FileDeleting = 1,
		FileDeleted,
		DirectoryProcessing,
		DirectoryDeleted,
		DeleteCompleted
	}
}
