using System;
using System.Collections.Concurrent;
using System.Threading;

/// <summary>Keeps up to a given number of reusable objects: <see cref="Rent"/> takes one (or makes one), <see cref="Return"/> resets it and keeps it, or releases it when the pool is full.</summary>
internal sealed class ObjectPool<T> where T : class
{
	private readonly ConcurrentBag<T> items = new ConcurrentBag<T>();

	private readonly int capacity;

	private readonly Func<T> create;

	private readonly Action<T> reset;

	private readonly Action<T> release;

	private int count;

	public ObjectPool(int capacity, Func<T> create, Action<T> reset, Action<T> release)
	{
		if (capacity < 0)
		{
			throw new ArgumentOutOfRangeException("capacity");
		}
		if (create == null)
		{
			throw new ArgumentNullException("create");
		}
		this.capacity = capacity;
		this.create = create;
		this.reset = reset;
		this.release = release;
	}

	public T Rent()
	{
		T item;
		if (items.TryTake(out item))
		{
			Interlocked.Decrement(ref count);
			return item;
		}
		return create();
	}

	public void Return(T item)
	{
		if (item == null)
		{
			throw new ArgumentNullException("item");
		}
		if (reset != null)
		{
			reset(item);
		}
		if (Interlocked.Increment(ref count) <= capacity)
		{
			items.Add(item);
			return;
		}
		Interlocked.Decrement(ref count);
		if (release != null)
		{
			release(item);
		}
	}
}
