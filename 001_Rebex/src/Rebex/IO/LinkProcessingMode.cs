/*
 * Link handling choice: FollowLinks is 0, SkipLinks 1 and ThrowExceptionOnLinks 2.
 */
namespace Rebex.IO
{
	public enum LinkProcessingMode
	{
		FollowLinks = 0,
		SkipLinks = 1,
		ThrowExceptionOnLinks = 2
	}
}
