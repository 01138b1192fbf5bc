/*
 * Keeps items in an array rented from BufferPool<T>.Shared, with offset marking the first unread
 * item and count the number of unread items after it. Producers write into the free tail from
 * GetFreeSegment and then Commit the number written, while consumers read the segment from
 * GetWrittenSegment and then Consume what they used, which moves offset forward. Producing first
 * compacts the unread items to index zero, so space left before offset is reclaimed. The async
 * variants run the same get-segment, callback, then commit-or-consume sequence through hand-built
 * state machines. Dispose and DetachPooled each take the array out once, so only one of them can
 * hand it on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

internal class PooledBuffer<T> : IDisposable
{
	/// <summary>
	/// Each Reset call runs one step: with State -1 it fetches the written segment and calls
	/// Consumer, and if the awaiter is not finished it saves it, sets State 0 and registers itself
	/// with Builder, so the next Reset with State 0 picks the saved awaiter up. The count goes to
	/// Owner.Consume, and State -2 marks completion with a result or an exception.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ConsumeStateMachine : IChainable
	{
		public int State;

		public AsyncVoidBuilder Builder;

		public PooledBuffer<T> Owner;

		public AsyncSegmentHandler<T> Consumer;

		public ArraySegment<T> Segment;

		public int Consumed;

		private ValueAwaiter<int> pendingAwaiter;

		void IChainable.Reset()
		{
			try
			{
				ValueAwaiter<int> awaiter;
				if (State != 0)
				{
					Segment = Owner.GetWrittenSegment();
					awaiter = TaskExtensions2.GetAwaiter2(Consumer(Segment));
					if (!awaiter.IsCompleted)
					{
						State = 0;
						pendingAwaiter = awaiter;
						Builder.AwaitOnCompleted<PooledBuffer<T>.ConsumeStateMachine>(ref this);
						return;
					}
				}
				else
				{
					awaiter = pendingAwaiter;
					pendingAwaiter = default(ValueAwaiter<int>);
					State = -1;
				}
				Consumed = awaiter.GetResult();
				awaiter = default(ValueAwaiter<int>);
				Owner.Consume(Consumed);
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		void IChainable.Chain(IChainable stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Mirrors ConsumeStateMachine for producing: the awaited count is passed to Owner.Commit and
	/// also becomes the task's result.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ProduceStateMachine : IChainable
	{
		public int State;

		public AsyncTaskBuilder2<int> Builder;

		public PooledBuffer<T> Owner;

		public AsyncSegmentCallback<T> Writer;

		public ArraySegment<T> Segment;

		public int Result;

		private ValueAwaiter<int> pendingAwaiter;

		void IChainable.Reset()
		{
			try
			{
				ValueAwaiter<int> awaiter;
				if (State != 0)
				{
					Segment = Owner.GetFreeSegment();
					awaiter = TaskExtensions2.GetAwaiter2(Writer(Segment));
					if (!awaiter.IsCompleted)
					{
						State = 0;
						pendingAwaiter = awaiter;
						Builder.AwaitOnCompleted<PooledBuffer<T>.ProduceStateMachine>(ref this);
						return;
					}
				}
				else
				{
					awaiter = pendingAwaiter;
					pendingAwaiter = default(ValueAwaiter<int>);
					State = -1;
				}
				int result = awaiter.GetResult();
				awaiter = default(ValueAwaiter<int>);
				Result = result;
				Owner.Commit(Result);
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(Result);
		}

		void IChainable.Chain(IChainable stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	private T[] buffer;

	/// <summary>
	/// Index of the first unread item; Consume moves it forward, Compact and EnsureCapacity set it
	/// to zero, and Clear leaves it unchanged.
	/// </summary>
	private int offset;

	private int count;

	public PooledBuffer(int capacity)
	{
		buffer = BufferPool<T>.Shared.Rent(capacity);
	}

	public int Count
	{
		get
		{
			return count;
		}
		private set
		{
			count = value;
		}
	}

	public int Capacity => buffer.Length;

	public void Commit(int length)
	{
		if (length > 0)
		{
			// Free space is what lies after the unread items: with length 16, offset 4 and count 6
			// it is 6, so Commit(7) throws while Commit(6) fills the array; zero or negative
			// lengths are ignored.
			if (length > buffer.Length - Count - offset)
			{
				throw new ArgumentOutOfRangeException();
			}
			Count += length;
		}
	}

	public void Clear()
	{
		Count = 0;
	}

	public void Consume(int length)
	{
		offset += length;
		Count -= length;
	}

	public void Dispose()
	{
		T[] array = Interlocked.Exchange(ref buffer, null);
		if (array != null)
		{
			BufferPool<T>.Shared.Return(array);
		}
	}

	public Pooled<ArraySegment<T>> DetachPooled()
	{
		T[] array = Interlocked.Exchange(ref buffer, null);
		if (array == null)
		{
			throw new ObjectDisposedException("array");
		}
		// The array, with the current offset and count, passes to the returned wrapper, and a
		// later Dispose of this buffer does nothing.
		return PooledSegments.Create<T>(array, offset, Count, BufferPool<T>.Shared);
	}

	public void EnsureCapacity(int capacity)
	{
		if (capacity <= Capacity)
		{
			return;
		}
		T[] array = BufferPool<T>.Shared.Rent(capacity);
		// Only the unread items are copied, to the start of the new array, before the old array
		// goes back to the pool.
		Array.Copy(buffer, offset, array, 0, Count);
		BufferPool<T>.Shared.Return(buffer);
		offset = 0;
		buffer = array;
	}

	public ArraySegment<T> GetWrittenSegment()
	{
		return new ArraySegment<T>(buffer, offset, Count);
	}

	public ArraySegment<T> GetSegment(int length)
	{
		if (length > Count)
		{
			throw new ArgumentOutOfRangeException("length", "Not enough items in the buffer");
		}
		return new ArraySegment<T>(buffer, offset, length);
	}

	public ByteSegment<T> GetStream(int length)
	{
		if (length > Count)
		{
			throw new ArgumentOutOfRangeException("length", "Not enough items in the buffer");
		}
		return new ByteSegment<T>(buffer, offset, length);
	}

	public ArraySegment<T> GetFreeSegment()
	{
		// With offset 4 and count 6, Compact moves items 4..9 to 0..5, so the free segment starts
		// at 6 and runs to the end of the array.
		Compact();
		int start = offset + Count;
		return new ArraySegment<T>(buffer, start, buffer.Length - start);
	}

	public int ConsumeWith(SegmentHandler<T> handler)
	{
		ArraySegment<T> segment = GetWrittenSegment();
		int consumed = handler(segment);
		Consume(consumed);
		return consumed;
	}

	[AsyncStateMachine(typeof(PooledBuffer<>.ConsumeStateMachine))]
	public void ConsumeAsync(AsyncSegmentHandler<T> consumer)
	{
		ConsumeStateMachine stateMachine = default(ConsumeStateMachine);
		stateMachine.Owner = this;
		stateMachine.Consumer = consumer;
		stateMachine.Builder = AsyncVoidBuilder.Create();
		stateMachine.State = -1;
		AsyncVoidBuilder builder = stateMachine.Builder;
		builder.AwaitOnCompleted<PooledBuffer<T>.ConsumeStateMachine>(ref stateMachine);
	}

	public int ProduceWith(SegmentCallback<T> writer)
	{
		ArraySegment<T> segment = GetFreeSegment();
		int written = writer(segment);
		Commit(written);
		return written;
	}

	[AsyncStateMachine(typeof(PooledBuffer<>.ProduceStateMachine))]
	public Task<int> ProduceAsync(AsyncSegmentCallback<T> writer)
	{
		ProduceStateMachine stateMachine = default(ProduceStateMachine);
		stateMachine.Owner = this;
		stateMachine.Writer = writer;
		stateMachine.Builder = AsyncTaskBuilder2<int>.Create();
		stateMachine.State = -1;
		AsyncTaskBuilder2<int> builder = stateMachine.Builder;
		builder.AwaitOnCompleted<PooledBuffer<T>.ProduceStateMachine>(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private void Compact()
	{
		if (offset <= 0)
		{
			return;
		}
		if (Count > 0)
		{
			Array.Copy(buffer, offset, buffer, 0, Count);
		}
		offset = 0;
	}
}
