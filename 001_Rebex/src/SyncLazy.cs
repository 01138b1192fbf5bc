/*
 * Lazily creates and caches one value per ArgumentValidation.CurrentThreadId key, all in one
 * dictionary guarded by lockObject. Public members check for disposal and then run a small closure
 * object through RunLocked, which is how the locked work hands its result back. The factory runs
 * while the lock is held, so other callers wait until it returns. A factory exception is cached
 * for that key and thrown again on later reads until Reset or Clear removes the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal class SyncLazy<T> : IDisposable
{
	private class CacheEntry
	{
		private T storedValue;

		private Exception storedException;

		public T Value
		{
			get
			{
				if (Exception != null)
				{
					throw Exception;
				}
				return storedValue;
			}
			set
			{
				storedValue = value;
			}
		}

		public Exception Exception
		{
			get
			{
				return storedException;
			}
			set
			{
				storedException = value;
			}
		}
	}

	private sealed class ValueGetter
	{
		public T result;

		public SyncLazy<T> owner;

		public void GetValue()
		{
			result = owner.GetOrCreate(owner.valueFactory, false);
		}
	}

	private sealed class ValueSetter
	{
		public SyncLazy<T> owner;

		public T newValue;

		public void Run()
		{
			owner.SetValue(newValue);
		}
	}

	private sealed class ValuesSnapshot
	{
		public IList<T> result;

		public SyncLazy<T> owner;

		public void BuildList()
		{
			// Reading entry.Value rethrows any stored exception, so one failed entry makes the
			// whole snapshot throw.
			result = owner.values.Values.Select(entry => entry.Value).ToList();
		}
	}

	private sealed class ContainsCheck
	{
		public bool result;

		public SyncLazy<T> owner;

		public void Check()
		{
			// True also when the entry holds a cached exception.
			result = owner.values.ContainsKey(ArgumentValidation.CurrentThreadId);
		}
	}

	private sealed class FactoryClosure
	{
		public T item;

		public T Create()
		{
			return item;
		}
	}

	private readonly object lockObject;

	private readonly Func<T> valueFactory;

	private readonly Dictionary<int, CacheEntry> values;

	private bool disposed;

	private static Func<T> defaultFactory;

	public T Value
	{
		get
		{
			ValueGetter getter = new ValueGetter();
			getter.owner = this;
			ThrowIfDisposed();
			getter.result = default(T);
			RunLocked(getter.GetValue);
			return getter.result;
		}
		set
		{
			ValueSetter setter = new ValueSetter();
			setter.owner = this;
			setter.newValue = value;
			ThrowIfDisposed();
			RunLocked(setter.Run);
		}
	}

	public IList<T> Values
	{
		get
		{
			ValuesSnapshot snapshot = new ValuesSnapshot();
			snapshot.owner = this;
			ThrowIfDisposed();
			snapshot.result = null;
			RunLocked(snapshot.BuildList);
			return snapshot.result;
		}
	}

	public bool IsValueCreated
	{
		get
		{
			ContainsCheck check = new ContainsCheck();
			check.owner = this;
			ThrowIfDisposed();
			check.result = false;
			RunLocked(check.Check);
			return check.result;
		}
	}

	public SyncLazy()
	{
		lockObject = new object();
		// Every instance made without a factory shares one static delegate returning default(T).
		if (SyncLazy<T>.defaultFactory == null)
		{
			SyncLazy<T>.defaultFactory = CreateDefault;
		}
		valueFactory = SyncLazy<T>.defaultFactory;
		values = new Dictionary<int, CacheEntry>();
	}

	public SyncLazy(Func<T> valueFactory)
	{
		lockObject = new object();
		if (valueFactory == null)
		{
			throw new ArgumentNullException("valueFactory");
		}
		this.valueFactory = valueFactory;
		values = new Dictionary<int, CacheEntry>();
	}

	public void Dispose()
	{
		// After disposal every public member except Dispose throws ObjectDisposedException;
		// Dispose(false) from the finalizer leaves the dictionary alone.
		if (!disposed)
		{
			Dispose(disposing: true);
			disposed = true;
			GC.SuppressFinalize(this);
		}
	}

	public void Reset()
	{
		ThrowIfDisposed();
		RunLocked(RemoveCurrent);
	}

	public void Clear()
	{
		ThrowIfDisposed();
		RunLocked(ClearValues);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ClearValues();
		}
	}

	private static T CreateDefault()
	{
		return default(T);
	}

	private void ThrowIfDisposed()
	{
		if (disposed)
		{
			throw new ObjectDisposedException(GetType().FullName);
		}
	}

	private void ClearValues()
	{
		values.Clear();
	}

	private void SetValue(T value)
	{
		FactoryClosure closure = new FactoryClosure();
		closure.item = value;
		// Setting replaces the caller's entry: it is removed first so GetOrCreate stores the new
		// value instead of returning the old one.
		GetOrCreate(closure.Create, replace: true);
	}

	private T GetOrCreate(Func<T> factory, bool replace)
	{
		if (replace)
		{
			RemoveCurrent();
		}
		CacheEntry entry;
		if (values.TryGetValue(ArgumentValidation.CurrentThreadId, out entry))
		{
			return entry.Value;
		}
		return CreateAndStore(factory);
	}

	private void RemoveCurrent()
	{
		values.Remove(ArgumentValidation.CurrentThreadId);
	}

	private T CreateAndStore(Func<T> factory)
	{
		try
		{
			T val = factory();
			values.Add(ArgumentValidation.CurrentThreadId, new CacheEntry
			{
				Value = val,
				Exception = null
			});
			return val;
		}
		catch (Exception exception)
		{
			// If the factory throws on the first read, the entry keeps the exception, the second
			// read throws that same object without calling the factory, and after Reset the next
			// read calls it again.
			values.Add(ArgumentValidation.CurrentThreadId, new CacheEntry
			{
				Value = default(T),
				Exception = exception
			});
			throw;
		}
	}

	private void RunLocked(Action action)
	{
		bool lockTaken = false;
		object obj = default(object);
		try
		{
			// Passing lockTaken by ref lets finally release the monitor only if it was really
			// entered.
			Monitor.Enter(obj = lockObject, ref lockTaken);
			action();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}

	~SyncLazy()
	{
		Dispose(disposing: false);
	}
}
