/*
 * Wraps a List<T> so each operation runs under a Monitor lock on a private object and sees the
 * list in a consistent state. Enumeration walks a copy taken under the lock, so it neither holds
 * the lock while iterating nor sees later changes. TakeFirst does the empty check, read and
 * removal under one lock, so two callers never get the same item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;

internal class SyncList<T> : IEnumerable<T>, IEnumerable
{
	private readonly List<T> items;

	private readonly object syncRoot;

	public T this[int index]
	{
		get
		{
			bool lockTaken = false;
			object syncObj = default(object);
			T result;
			try
			{
				Monitor.Enter(syncObj = syncRoot, ref lockTaken);
				// An index outside 0..Count-1 throws ArgumentOutOfRangeException from List<T>, and
				// finally still releases the lock.
				result = items[index];
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncObj);
				}
			}
			return result;
		}
	}

	public SyncList()
	{
		items = new List<T>();
		syncRoot = new object();
	}

	public void Add(T item)
	{
		bool lockTaken = false;
		object syncObj = default(object);
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			items.Add(item);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
	}

	public void AddRange(IEnumerable<T> collection)
	{
		bool lockTaken = false;
		object syncObj = default(object);
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			// The whole range is added under one lock, so no other call interleaves with it.
			items.AddRange(collection);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
	}

	public void Remove(T item)
	{
		bool lockTaken = false;
		object syncObj = default(object);
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			// Removes only the first item equal by default equality, and does nothing if none
			// matches.
			items.Remove(item);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
	}

	public bool Contains(T item)
	{
		bool lockTaken = false;
		object syncObj = default(object);
		bool result;
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			result = items.Contains(item);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
		return result;
	}

	public List<T> ToList()
	{
		bool lockTaken = false;
		object syncObj = default(object);
		List<T> result;
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			// Returns a new list, so the caller can change it without affecting this one.
			List<T> list = new List<T>(items);
			result = list;
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
		return result;
	}

	public Maybe<T> TakeFirst()
	{
		object syncObj = default(object);
		bool lockTaken = false;
		Maybe<T> result;
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			if (items.Count == 0)
			{
				// An empty list yields None rather than throwing.
				result = MaybeFactory.None<T>();
			}
			else
			{
				Maybe<T> first = MaybeFactory.Some<T>(items[0]);
				items.RemoveAt(0);
				result = first;
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
		return result;
	}

	public T[] ToArray()
	{
		bool lockTaken = false;
		object syncObj = default(object);
		T[] result;
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			result = items.ToArray();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
		return result;
	}

	public IEnumerator<T> GetEnumerator()
	{
		// Each enumeration copies the list, so its cost grows with the item count.
		return ToList().GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void Clear()
	{
		bool lockTaken = false;
		object syncObj = default(object);
		try
		{
			Monitor.Enter(syncObj = syncRoot, ref lockTaken);
			items.Clear();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncObj);
			}
		}
	}
}
