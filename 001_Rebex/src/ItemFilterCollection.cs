/*
 * A list of item filters, optionally created holding one filter.
 */
using System.Collections.Generic;

internal class ItemFilterCollection : List<ItemFilter>
{
	public ItemFilterCollection()
	{
	}

	public ItemFilterCollection(ItemFilter filter)
	{
		Add(filter);
	}
}
