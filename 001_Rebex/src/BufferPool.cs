using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;

/// <summary>
/// Reusable arrays: <see cref="Rent"/> hands out an array of at least the asked length (lengths are powers of two),
/// <see cref="Return"/> takes it back for the next <see cref="Rent"/>. Arrays the pool did not hand out are ignored on return.
/// </summary>
internal sealed class BufferPool<T>
{
	private const int MinimumLength = 16;

	private const int MaximumLength = 1024 * 1024;

	private const int ArraysPerLength = 16;

	private static readonly BufferPool<T> shared = new BufferPool<T>();

	private readonly ConcurrentBag<T[]>[] buckets;

	private readonly ConditionalWeakTable<T[], Lease> leases = new ConditionalWeakTable<T[], Lease>();

	private BufferPool()
	{
		int count = 0;
		for (int length = MinimumLength; length <= MaximumLength; length <<= 1)
		{
			count++;
		}
		buckets = new ConcurrentBag<T[]>[count];
		for (int i = 0; i < count; i++)
		{
			buckets[i] = new ConcurrentBag<T[]>();
		}
	}

	public static BufferPool<T> Shared => shared;

	public T[] Rent(int minimumLength)
	{
		if (minimumLength < 0)
		{
			throw new ArgumentOutOfRangeException("minimumLength");
		}
		int index = GetBucketIndex(minimumLength);
		if (index < 0)
		{
			return new T[minimumLength];
		}
		T[] array;
		if (buckets[index].TryTake(out array))
		{
			Lease lease;
			if (leases.TryGetValue(array, out lease))
			{
				Interlocked.Exchange(ref lease.Pooled, 0);
			}
			return array;
		}
		array = new T[MinimumLength << index];
		leases.Add(array, new Lease());
		return array;
	}

	public void Return(T[] array)
	{
		if (array == null)
		{
			throw new ArgumentNullException("array");
		}
		Lease lease;
		if (!leases.TryGetValue(array, out lease) || Interlocked.Exchange(ref lease.Pooled, 1) != 0)
		{
			return;
		}
		ConcurrentBag<T[]> bucket = buckets[GetBucketIndex(array.Length)];
		if (bucket.Count < ArraysPerLength)
		{
			bucket.Add(array);
		}
	}

	private static int GetBucketIndex(int length)
	{
		if (length > MaximumLength)
		{
			return -1;
		}
		int index = 0;
		for (int size = MinimumLength; size < length; size <<= 1)
		{
			index++;
		}
		return index;
	}

	private sealed class Lease
	{
		public int Pooled;
	}
}
