/*
 * Extension helpers over async channels. ReadFullyAsync loops until a buffer is filled from a
 * reader, and WriteAllAsync loops until a whole segment is written. The rest are thin wrappers
 * that add a timeout, a cancellation token or both to one read or write. Paired wrappers taking an
 * int or a TimeSpan timeout differ only in the Timeout or Timeout2 overload they call. Some
 * variants add a continuation that disposes the channel when the task faulted with a
 * TimeoutException. Both loops are hand-written state machine structs driven by AsyncTaskBuilder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

internal static class ChannelExtensions
{
	/// <summary>
	/// Completes only once every byte of buffer is filled, reading as many times as needed. It
	/// faults with EndOfStreamException if a read returns 0 first. The machine starts at state -1
	/// and finishes the builder's task itself.
	/// </summary>
	[AsyncStateMachine(typeof(ChannelExtensions.ReadFullyStateMachine))]
	public static Task ReadFullyAsync(this IAsyncReader stream, ByteSegment<byte> buffer)
	{
		ChannelExtensions.ReadFullyStateMachine stateMachine = default(ChannelExtensions.ReadFullyStateMachine);
		stateMachine.stream = stream;
		stateMachine.buffer = buffer;
		stateMachine.builder = AsyncTaskBuilder.Create();
		stateMachine.state = -1;
		AsyncTaskBuilder builder = stateMachine.builder;
		builder.AwaitOnCompleted<ChannelExtensions.ReadFullyStateMachine>(ref stateMachine);
		return stateMachine.builder.Task;
	}

	/// <summary>
	/// Writes the whole segment with no cancellation, through the WriteSegmentAsync extension
	/// below.
	/// </summary>
	public static Task WriteBytesAsync(this IAsyncStreamPipe channel, ByteSegment<byte> data)
	{
		return channel.WriteSegmentAsync((ArraySegment<byte>)data, CancellationToken.None);
	}

	public static Task WriteBytesWithTimeout(this IAsyncStreamPipe channel, ByteSegment<byte> data, int timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		// Uses the int overload of Timeout2; the TimeSpan variant below differs only in that.
		return channel.WriteBytesAsync(data).Timeout2(timeout);
	}

	public static Task WriteBytesWithTimeSpan(this IAsyncStreamPipe channel, ByteSegment<byte> data, TimeSpan timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteBytesAsync(data).Timeout2(timeout);
	}

	/// <summary>
	/// Writes all of data by looping in WriteAllAsync. The token is checked before each chunk and
	/// is also attached to the whole task by WithCancellation2. A segment with a null array is
	/// rejected before any write starts.
	/// </summary>
	public static Task WriteSegmentAsync(this IAsyncStreamPipe channel, ArraySegment<byte> data, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		if (data.Array == null)
		{
			throw new ArgumentException("Array cannot be null.", "data");
		}
		return ChannelExtensions.WriteAllAsync(channel, (ByteSegment<byte>)data, cancellationToken).WithCancellation2(cancellationToken);
	}

	public static Task WriteBytesWithTimeSpanAndToken(this IAsyncStreamPipe channel, ByteSegment<byte> data, TimeSpan timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		// Here the timeout wraps the write and the token is attached last, the reverse of the
		// order used in WriteSegmentWithTimeout.
		return channel.WriteSegmentAsync((ArraySegment<byte>)data, cancellationToken).Timeout2(timeout).WithCancellation2(cancellationToken);
	}

	public static Task WriteBytesWithTimeoutAndToken(this IAsyncStreamPipe channel, ByteSegment<byte> data, int timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync((ArraySegment<byte>)data, cancellationToken).Timeout2(timeout).WithCancellation2(cancellationToken);
	}

	public static Task WriteSegmentWithTimeout(this IAsyncStreamPipe channel, ArraySegment<byte> data, int timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		// A continuation checks the finished task and disposes the channel only if it faulted with
		// a TimeoutException. Cancellation or any other failure leaves the channel open.
		return channel.WriteSegmentAsync(data, cancellationToken).WithCancellation2(cancellationToken).Timeout2(timeout)
			.ContinueWithAction(delegate(Task task)
			{
				ChannelExtensions.DisposeOnTimeout(channel, task);
			});
	}

	public static Task WriteSegmentWithTimeSpan(this IAsyncStreamPipe channel, ArraySegment<byte> data, TimeSpan timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data, cancellationToken).WithCancellation2(cancellationToken).Timeout2(timeout)
			.ContinueWithAction(delegate(Task task)
			{
				ChannelExtensions.DisposeOnTimeout(channel, task);
			});
	}

	public static Task WriteSegmentTimed(this IAsyncStreamPipe channel, ArraySegment<byte> data, TimeSpan timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		// Same disposal on timeout but without a token, because WriteBytesAsync writes with
		// CancellationToken.None.
		return channel.WriteBytesAsync((ByteSegment<byte>)data).Timeout2(timeout).ContinueWithAction(delegate(Task task)
		{
			ChannelExtensions.DisposeOnTimeout(channel, task);
		});
	}

	public static Task WriteSegmentCounted(this IAsyncStreamPipe channel, ArraySegment<byte> data, int timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteBytesAsync((ByteSegment<byte>)data).Timeout2(timeout).ContinueWithAction(delegate(Task task)
		{
			ChannelExtensions.DisposeOnTimeout(channel, task);
		});
	}

	/// <summary>
	/// Single reads return the count from one ReadSomeAsync, which may be less than the buffer
	/// length. ReadFullyAsync is the one that fills it.
	/// </summary>
	public static Task<int> ReadSegmentWithTimeout(this IAsyncReader channel, ArraySegment<byte> buffer, int timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.ReadSomeAsync(buffer).Timeout(timeout);
	}

	public static Task<int> ReadSegmentWithTimeSpan(this IAsyncReader channel, ArraySegment<byte> buffer, TimeSpan timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.ReadSomeAsync(buffer).Timeout(timeout);
	}

	public static Task<int> ReadSegmentWithToken(this IAsyncReader channel, ArraySegment<byte> buffer, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.ReadSomeAsync(buffer).WithCancellation(cancellationToken);
	}

	public static Task<int> ReadSegmentWithTimeoutAndToken(this IAsyncReader channel, ArraySegment<byte> buffer, int timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		// The token is attached before the timeout, so Timeout wraps a task that is already
		// cancellable.
		return channel.ReadSomeAsync(buffer).WithCancellation(cancellationToken).Timeout(timeout);
	}

	public static Task<int> ReadSegmentWithTimeSpanAndToken(this IAsyncReader channel, ArraySegment<byte> buffer, TimeSpan timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.ReadSomeAsync(buffer).WithCancellation(cancellationToken).Timeout(timeout);
	}

	/// <summary>
	/// These variants pass data to the channel's own single-argument WriteSegmentAsync, which
	/// returns a count. They wrap that task in a timeout, a token or both, as the ReadSegment
	/// variants do for reads.
	/// </summary>
	public static Task<int> ReadChannelSegmentWithTimeout(this IAsyncStreamPipe channel, ArraySegment<byte> data, int timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).Timeout(timeout);
	}

	public static Task<int> ReadChannelSegmentWithTimeSpan(this IAsyncStreamPipe channel, ArraySegment<byte> data, TimeSpan timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).Timeout(timeout);
	}

	public static Task<int> ReadChannelSegmentWithToken(this IAsyncStreamPipe channel, ArraySegment<byte> data, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).WithCancellation(cancellationToken);
	}

	public static Task<int> ReadChannelSegmentWithTimeSpanAndToken(this IAsyncStreamPipe channel, ArraySegment<byte> data, TimeSpan timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).WithCancellation(cancellationToken).Timeout(timeout);
	}

	public static Task<int> ReadChannelSegmentWithTimeoutAndToken(this IAsyncStreamPipe channel, ArraySegment<byte> data, int timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).WithCancellation(cancellationToken).Timeout(timeout);
	}

	public static Task<int> ReadSegmentCountedAndToken(this IAsyncReader channel, ArraySegment<byte> buffer, int timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		// GetResultDisposingOnTimeout reads task.Result, so a failed or canceled read throws there
		// instead of turning into a count.
		return channel.ReadSomeAsync(buffer).WithCancellation(cancellationToken).Timeout(timeout)
			.ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
			{
				return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
			}));
	}

	public static Task<int> ReadSegmentTimedAndToken(this IAsyncReader channel, ArraySegment<byte> buffer, TimeSpan timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.ReadSomeAsync(buffer).WithCancellation(cancellationToken).Timeout(timeout)
			.ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
			{
				return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
			}));
	}

	public static Task<int> ReadSegmentCounted(this IAsyncReader channel, ArraySegment<byte> buffer, int timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.ReadSomeAsync(buffer).Timeout(timeout).ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
		{
			return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
		}));
	}

	public static Task<int> ReadSegmentTimed(this IAsyncReader channel, ArraySegment<byte> buffer, TimeSpan timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.ReadSomeAsync(buffer).Timeout(timeout).ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
		{
			return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
		}));
	}

	/// <summary>
	/// Counterparts of the disposing read variants, with the same continuation applied to the
	/// channel's single-argument WriteSegmentAsync.
	/// </summary>
	public static Task<int> ReadChannelSegmentCountedAndToken(this IAsyncStreamPipe channel, ArraySegment<byte> data, int timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).WithCancellation(cancellationToken).Timeout(timeout)
			.ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
			{
				return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
			}));
	}

	public static Task<int> ReadChannelSegmentTimedAndToken(this IAsyncStreamPipe channel, ArraySegment<byte> data, TimeSpan timeout, CancellationToken cancellationToken)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).WithCancellation(cancellationToken).Timeout(timeout)
			.ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
			{
				return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
			}));
	}

	public static Task<int> ReadChannelSegmentTimed(this IAsyncStreamPipe channel, ArraySegment<byte> data, TimeSpan timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).Timeout(timeout).ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
		{
			return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
		}));
	}

	public static Task<int> ReadChannelSegmentCounted(this IAsyncStreamPipe channel, ArraySegment<byte> data, int timeout)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return channel.WriteSegmentAsync(data).Timeout(timeout).ContinueWithResult2(new Func<Task<int>, int>(delegate(Task<int> task)
		{
			return ChannelExtensions.GetResultDisposingOnTimeout(channel, task);
		}));
	}

	/// <summary>
	/// Disposes first and only then reads Result. On a timeout, the channel is already disposed
	/// when the exception is rethrown wrapped in AggregateException. A successful task simply
	/// yields its count.
	/// </summary>
	private static int GetResultDisposingOnTimeout(IDisposable channel, Task<int> task)
	{
		if (ChannelExtensions.IsTimeout(task))
		{
			channel.Dispose();
		}
		return task.Result;
	}

	/// <summary>
	/// Same timeout check without a result, for writes that return a plain Task.
	/// </summary>
	private static void DisposeOnTimeout(IDisposable channel, Task task)
	{
		if (ChannelExtensions.IsTimeout(task))
		{
			channel.Dispose();
		}
	}

	/// <summary>
	/// True only for a faulted task whose first inner exception is a TimeoutException. A canceled
	/// task counts as no timeout, and so does one where the TimeoutException is not first among
	/// several exceptions.
	/// </summary>
	private static bool IsTimeout(Task task)
	{
		if (task.IsFaulted && task.Exception != null && task.Exception.InnerExceptions != null && task.Exception.InnerExceptions.Count > 0)
		{
			return task.Exception.InnerExceptions[0] is TimeoutException;
		}
		return false;
	}

	/// <summary>
	/// Loops until the segment is empty. Each pass writes the remaining tail and slices off the
	/// count the channel reports as written.
	/// </summary>
	[AsyncStateMachine(typeof(ChannelExtensions.ReadStateMachine))]
	private static Task WriteAllAsync(IAsyncStreamPipe channel, ByteSegment<byte> buffer, CancellationToken cancellationToken)
	{
		ChannelExtensions.ReadStateMachine stateMachine = default(ChannelExtensions.ReadStateMachine);
		stateMachine.channel = channel;
		stateMachine.buffer = buffer;
		stateMachine.cancellationToken = cancellationToken;
		stateMachine.builder = AsyncTaskBuilder.Create();
		stateMachine.state = -1;
		AsyncTaskBuilder builder = stateMachine.builder;
		builder.AwaitOnCompleted<ChannelExtensions.ReadStateMachine>(ref stateMachine);
		return stateMachine.builder.Task;
	}

	/// <summary>
	/// State machine for ReadFullyAsync. state is -1 while running, 0 while suspended on a read and
	/// -2 once the task is finished. awaiter keeps the pending read across a suspension.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ReadFullyStateMachine : IChainable
	{

		public int state;

		public AsyncTaskBuilder builder;

		public IAsyncReader stream;

		public ByteSegment<byte> buffer;

		/// <summary>
		/// Bytes still to fill. Example: with a 10-byte buffer and a first read of 4, remaining
		/// becomes 6 and the next read goes into buffer.Slice(4).
		/// </summary>
		public int remaining;

		/// <summary>
		/// Count returned by the latest read.
		/// </summary>
		public int written;

		private ValueAwaiter<int> awaiter;

		/// <summary>
		/// Runs the machine's steps each time it is called. A call with state 0 resumes with the
		/// stored awaiter instead of starting a new read.
		/// </summary>
		void IChainable.Reset()
		{
			try
			{
				bool resuming = state == 0;
				// remaining is set only on the first entry, so a resume keeps the value left by
				// the previous pass.
				if (!resuming)
				{
					remaining = buffer.Count;
				}
				while (resuming || remaining > 0)
				{
					ValueAwaiter<int> currentAwaiter;
					if (resuming)
					{
						currentAwaiter = awaiter;
						awaiter = default(ValueAwaiter<int>);
						state = -1;
						resuming = false;
					}
					else
					{
						currentAwaiter = TaskExtensions2.ConfigureAwait2<int>(stream.ReadSomeAsync((ArraySegment<byte>)buffer.Slice(buffer.Count - remaining)), false).GetAwaiter();
						// An unfinished read suspends the machine: the awaiter is saved, state
						// becomes 0 and the builder is asked to call back on completion. This call
						// then returns without completing the task.
						if (!currentAwaiter.IsCompleted)
						{
							state = 0;
							awaiter = currentAwaiter;
							builder.AwaitOnCompleted<ValueAwaiter<int>, ChannelExtensions.ReadFullyStateMachine>(ref currentAwaiter, ref this);
							return;
						}
					}
					written = currentAwaiter.GetResult();
					// A zero-byte read means no more data arrived before the buffer was full, so
					// the task faults instead of looping.
					if (written == 0)
					{
						throw new EndOfStreamException();
					}
					remaining = remaining - written;
				}
			}
			catch (Exception ex)
			{
				// Any exception, including EndOfStreamException or a failed read, leaves the
				// machine at state -2 and faults the task.
				state = -2;
				builder.SetException(ex);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		void IChainable.Chain(IChainable stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// State machine for WriteAllAsync. It uses the same state values as ReadFullyStateMachine: -1
	/// running, 0 suspended, -2 done.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ReadStateMachine : IChainable
	{

		public int state;

		public AsyncTaskBuilder builder;

		public IAsyncStreamPipe channel;

		public ByteSegment<byte> buffer;

		public CancellationToken cancellationToken;

		public int written;

		private ValueAwaiter<int> awaiter;

		void IChainable.Reset()
		{
			try
			{
				bool resuming = state == 0;
				// There is no separate remaining count here; buffer itself shrinks by slicing
				// after each write.
				while (resuming || !buffer.IsEmpty)
				{
					ValueAwaiter<int> currentAwaiter;
					if (resuming)
					{
						currentAwaiter = awaiter;
						awaiter = default(ValueAwaiter<int>);
						state = -1;
						resuming = false;
					}
					else
					{
						// Cancellation is checked only before a chunk is started, not while a
						// write is pending.
						cancellationToken.ThrowIfCancellationRequested();
						currentAwaiter = TaskExtensions2.ConfigureAwait2<int>(channel.WriteSegmentAsync((ArraySegment<byte>)buffer), false).GetAwaiter();
						if (!currentAwaiter.IsCompleted)
						{
							state = 0;
							awaiter = currentAwaiter;
							builder.AwaitOnCompleted<ValueAwaiter<int>, ChannelExtensions.ReadStateMachine>(ref currentAwaiter, ref this);
							return;
						}
					}
					written = currentAwaiter.GetResult();
					// Example: with 10 bytes and 6 written, buffer becomes the last 4 bytes and
					// the loop writes again.
					buffer = buffer.Slice(written);
				}
			}
			catch (Exception ex)
			{
				state = -2;
				builder.SetException(ex);
				return;
			}
			state = -2;
			builder.SetResult();
		}

		void IChainable.Chain(IChainable stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}
}
