using System;
using System.Collections.Generic;

/// <summary>
/// Small sequence helpers: run an action on every item, add an item at either end.
/// </summary>
internal static class ArrayUtils
{
	/// <summary>Runs the action on every item, in order.</summary>
	public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
	{
		if (items == null)
			throw new ArgumentNullException("items");
		if (action == null)
			throw new ArgumentNullException("action");
		foreach (T item in items)
			action(item);
	}

	/// <summary>
	/// Runs the action on every item at once (not lazily) and returns the items in an array,
	/// so the sequence is enumerated only once.
	/// </summary>
	public static T[] Apply<T>(IEnumerable<T> items, Action<T> action)
	{
		if (items == null)
			throw new ArgumentNullException("items");
		if (action == null)
			throw new ArgumentNullException("action");
		List<T> list = new List<T>();
		foreach (T item in items)
		{
			action(item);
			list.Add(item);
		}
		return list.ToArray();
	}

	/// <summary>The items followed by one more item.</summary>
	public static IEnumerable<T> Append<T>(IEnumerable<T> items, T item)
	{
		foreach (T current in items)
			yield return current;
		yield return item;
	}

	/// <summary>One item followed by the items.</summary>
	public static IEnumerable<T> Prepend<T>(IEnumerable<T> items, T item)
	{
		yield return item;
		foreach (T current in items)
			yield return current;
	}
}
