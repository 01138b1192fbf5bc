/*
 * Choices for a target that already exists, numbered explicitly from ThrowException at 0 to
 * OverwriteDifferentChecksum at 7.
 */
namespace Rebex.IO
{
	public enum ActionOnExistingFiles
	{
		ThrowException = 0,
		SkipAll = 1,
		OverwriteAll = 2,
		OverwriteOlder = 3,
		OverwriteDifferentSize = 4,
		ResumeIfPossible = 5,
		Rename = 6,
		OverwriteDifferentChecksum = 7
	}
}
