/*
 * Sort direction: Ascending is 0 and Descending is 1.
 */
namespace Rebex
{
	public enum SortingOrder
	{
		Ascending,
		Descending
	}
}
