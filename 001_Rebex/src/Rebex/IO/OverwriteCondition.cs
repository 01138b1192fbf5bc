/*
 * Overwrite conditions with values 0, 1, 2 and 4, declared without a Flags attribute.
 */
namespace Rebex.IO
{
	public enum OverwriteCondition
	{
		None = 0,
		SizeDiffers = 1,
		Older = 2,
		ChecksumDiffers = 4
	}
}
