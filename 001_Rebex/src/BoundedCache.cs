/*
 * Caches values under one lock in two dictionaries, a current and a previous generation. Time
 * comes from a tick counter that tolerates wrap-around and is cut into generations of
 * GenerationLength ticks. Every public call except Clear first runs AdvanceGeneration. Lookups
 * fall back to the previous dictionary, drop entries that have been idle too long and move hits
 * back into the current one.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal class BoundedCache<TKey, TValue>
{
	private class TickClock
	{
		private long elapsedTicks;

		private int lastTickCount;

		public long ElapsedTicks
		{
			get
			{
				int tickCount = lastTickCount;
				int num = Environment.TickCount;
				lastTickCount = num;
				// The int difference wraps in unchecked arithmetic and the uint cast keeps it
				// non-negative, so the count keeps rising across a TickCount rollover: a last
				// value of int.MaxValue and a current value of int.MinValue adds 1. This holds
				// only if the getter runs at least once per rollover period.
				elapsedTicks += (uint) (num - tickCount);
				return elapsedTicks;
			}
		}

		public TickClock()
		{
			Reset();
		}

		public void Reset()
		{
			elapsedTicks = 0L;
			lastTickCount = Environment.TickCount;
		}
	}

	private class CacheEntry
	{
		private long lastAccess;

		private TValue value;

		public TValue Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public CacheEntry(TValue value, TickClock clock)
		{
			Value = value;
			Touch(clock);
		}

		public bool IsFresh(int length, TickClock clock)
		{
			// True when the entry was last touched more than length ticks ago: with lastAccess
			// 100, length 50 and elapsed 151 it returns true, and FindIn then drops the entry.
			return lastAccess + length < clock.ElapsedTicks;
		}

		public void Touch(TickClock clock)
		{
			lastAccess = clock.ElapsedTicks;
		}
	}

	private readonly object syncRoot;

	private readonly int generationLength;

	private readonly TickClock clock;

	private Dictionary<TKey, CacheEntry> currentGeneration;

	private Dictionary<TKey, CacheEntry> previousGeneration;

	private long generation;

	public int GenerationLength
	{
		get
		{
			return generationLength;
		}
	}

	public BoundedCache(int generationLength)
	{
		syncRoot = new object();
		this.generationLength = generationLength;
		clock = new TickClock();
		currentGeneration = new Dictionary<TKey, CacheEntry>();
		previousGeneration = new Dictionary<TKey, CacheEntry>();
		generation = GetGeneration();
	}

	private long GetGeneration()
	{
		// At tick 2500 with a length of 1000 this gives generation 2. A length of zero makes the
		// division throw, starting in the constructor.
		return clock.ElapsedTicks / GenerationLength;
	}

	public TValue AddOrUpdate(TKey key, TValue value)
	{
		bool lockTaken = false;
		object obj = default(object);
		TValue result;
		try
		{
			Monitor.Enter(obj = syncRoot, ref lockTaken);
			AdvanceGeneration();
			// Passing false keeps an existing entry even after long idleness, and only its value
			// is replaced.
			CacheEntry entry = Find(key, false);
			if (entry != null)
			{
				entry.Value = value;
			}
			else
			{
				currentGeneration[key] = new CacheEntry(value, clock);
			}
			result = value;
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
		return result;
	}

	public TValue Get(TKey key)
	{
		object obj = default(object);
		bool lockTaken = false;
		try
		{
			Monitor.Enter(obj = syncRoot, ref lockTaken);
			AdvanceGeneration();
			CacheEntry entry = Find(key, true);
			if (entry != null)
			{
				return entry.Value;
			}
			return default(TValue);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}

	public bool TryGet(TKey key, out TValue value)
	{
		object obj = default(object);
		bool lockTaken = false;
		try
		{
			Monitor.Enter(obj = syncRoot, ref lockTaken);
			AdvanceGeneration();
			CacheEntry entry = Find(key, true);
			if (entry != null)
			{
				value = entry.Value;
				return true;
			}
			value = default(TValue);
			return false;
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}

	public void Clear()
	{
		bool lockTaken = false;
		object obj = default(object);
		try
		{
			Monitor.Enter(obj = syncRoot, ref lockTaken);
			previousGeneration.Clear();
			currentGeneration.Clear();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}

	private void AdvanceGeneration()
	{
		long num = GetGeneration();
		if (num == generation)
		{
			return;
		}
		// A jump of more than one generation empties both dictionaries, because every entry is
		// then at least a full generation old.
		previousGeneration.Clear();
		if (num == generation + 1L)
		{
			ArgumentValidation.yvxv(ref previousGeneration, ref currentGeneration);
		}
		else
		{
			currentGeneration.Clear();
		}
		generation = num;
	}

	private CacheEntry Find(TKey key, bool removeStale)
	{
		CacheEntry entry = FindIn(currentGeneration, key, false);
		if (entry != null)
		{
			return entry;
		}
		entry = FindIn(previousGeneration, key, removeStale);
		if (entry != null)
		{
			// A hit found in the previous dictionary is moved into the current one, so later
			// lookups find it there first.
			previousGeneration.Remove(key);
			currentGeneration[key] = entry;
		}
		return entry;
	}

	private CacheEntry FindIn(Dictionary<TKey, CacheEntry> dictionary, TKey key, bool removeStale)
	{
		CacheEntry value;
		if (dictionary.TryGetValue(key, out value))
		{
			if (removeStale && value.IsFresh(GenerationLength, clock))
			{
				dictionary.Remove(key);
				value = null;
			}
			else
			{
				value.Touch(clock);
			}
		}
		return value;
	}
}
