/*
 * Time comparison granularity with explicit values 0, 1, 2 and 5, leaving 3 and 4 unnamed.
 */
namespace Rebex
{
	public enum TimeComparisonGranularity
	{
		None = 0,
		Seconds = 1,
		TwoSeconds = 2,
		Days = 5
	}
}
