/*
 * Says whether an interval bound is included (0) or excluded (1).
 */
namespace Rebex
{
	public enum IntervalBoundMode
	{
		Include,
		Exclude
	}
}
