/*
 * Wraps one value as a sequence through a single object that serves as both enumerable and
 * enumerator and yields the value exactly once per enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

internal static class SequenceFactory
{
	private sealed class SingleItemEnumerable<T> : IEnumerable<T>, IEnumerator<T>, IDisposable, IEnumerable, IEnumerator
	{
		private T current;

		private int state;

		private int initialThreadId;

		public T iterationItem;

		public T sourceItem;

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			int num = Thread.CurrentThread.ManagedThreadId;
			SingleItemEnumerable<T> obj;
			// State -2 marks an instance that has not been enumerated yet. Only the first request
			// on the creating thread reuses it, and any later or cross-thread request gets a fresh
			// enumerator, so separate enumerations never share state.
			if (state == -2 && num == initialThreadId)
			{
				state = 0;
				obj = this;
			}
			else
			{
				obj = new SingleItemEnumerable<T>(0);
			}
			obj.iterationItem = sourceItem;
			return obj;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<T>)this).GetEnumerator();
		}

		/// <summary>
		/// State 0 yields the item and moves to 1, the next call sets -1, and every call after that
		/// returns false.
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			switch (state)
			{
				case 0:
					state = -1;
					current = iterationItem;
					state = 1;
					return true;
				case 1:
					state = -1;
					break;
			}
			return false;
		}

		T IEnumerator<T>.Current
		{
			get
			{
				return current;
			}
		}

		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		void IDisposable.Dispose()
		{
		}

		object IEnumerator.Current
		{
			get
			{
				return current;
			}
		}

		public SingleItemEnumerable(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}
	}

	public static IEnumerable<T> ToSingleEnumerable<T>(this T item)
	{
		SingleItemEnumerable<T> enumerable = new SingleItemEnumerable<T>(-2);
		enumerable.sourceItem = item;
		return enumerable;
	}
}
