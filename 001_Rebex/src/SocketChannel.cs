/*
 * Presents a System.Net.Sockets.Socket as an asynchronous channel. It uses two reusable
 * SocketAsyncEventArgs, one for receives and one for sends, and each is turned into a Task through
 * a TaskCompletionSource kept in UserToken. Reads and writes both pass through ReceiveOrSendAsync.
 * Every completion ends in SocketAsyncOperationCompleted, whether it arrives from the Completed
 * event or from an inline call when the socket finished synchronously. Since each direction reuses
 * one args object, a new read must wait until the previous read completes, and likewise for
 * writes. FlushAsync and Dispose shut down sending and then dispose the socket and both args
 * through the gate's final operation, swallowing any error.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

internal class SocketChannel : ChannelBase, IAsyncStreamPipe, IAsyncReader, IChannelSession, IDisposable, IFlushable, ISocketHolder
{
	private const int S_NOTSOCK = 10038;

	private const int S_CONNRESET = 10054;

	private const int S_CONNABORTED = 10053;

	private readonly OperationGate<SocketChannel> executor;

	private bool disposed;

	private readonly Socket socket;

	private readonly SocketAsyncEventArgs receiveOperation;

	private readonly SocketAsyncEventArgs sendOperation;

	/// <summary>
	/// The delegates are cached in static fields, so a read or write does not allocate a new
	/// delegate.
	/// </summary>
	private static readonly Func<Socket, SocketAsyncEventArgs, bool> receiveDelegate = ReceiveAsync;

	private static readonly Func<Socket, SocketAsyncEventArgs, bool> sendDelegate = SendAsync;

	public SocketChannel(Socket socket)
	{
		if (socket == null)
		{
			throw new ArgumentNullException("socket");
		}
		this.socket = socket;
		executor = new OperationGate<SocketChannel>();
		receiveOperation = CreateAsyncEventArgs();
		sendOperation = CreateAsyncEventArgs();
		disposed = false;
	}

	public virtual Task<int> ReadSomeAsync(ArraySegment<byte> buffer)
	{
		executor.Validate();
		TaskCompletionSource<int> source = new TaskCompletionSource<int>();
		ReceiveOrSendAsync(source, buffer, receiveDelegate, receiveOperation);
		return source.Task;
	}

	public virtual Task<int> WriteSegmentAsync(ArraySegment<byte> buffer)
	{
		executor.Validate();
		executor.ValidateWrite();
		TaskCompletionSource<int> source = new TaskCompletionSource<int>();
		ReceiveOrSendAsync(source, buffer, sendDelegate, sendOperation);
		return source.Task;
	}

	public virtual Task CloseAsync()
	{
		executor.Validate();
		return ShutdownSendOnceAsync();
	}

	public void Dispose()
	{
		FlushAsync().Wait();
	}

	public Task FlushAsync()
	{
		return DisposeImplAsync();
	}

	protected virtual void Dispose(bool disposing)
	{
		// Resources are released only when disposing is true; a call with false does nothing.
		if (!disposing)
		{
			return;
		}
		socket.Dispose();
		receiveOperation.Completed -= SocketAsyncOperationCompleted;
		sendOperation.Completed -= SocketAsyncOperationCompleted;
		receiveOperation.Dispose();
		sendOperation.Dispose();
	}

	protected virtual Task ShutdownSend()
	{
		try
		{
			socket.Shutdown(SocketShutdown.Send);
		}
		catch (SocketException ex)
		{
			int num = SocketErrorHelper.GetErrorCode(ex);
			switch (num)
			{
			// Aborted, reset or not-a-socket errors mean the connection is already gone, so the
			// shutdown is treated as done; any other error propagates.
			case S_CONNABORTED:
			case S_CONNRESET:
			case S_NOTSOCK:
				break;
			default:
				throw;
			}
		}
		return TaskUtilities.Completed;
	}

	private SocketAsyncEventArgs CreateAsyncEventArgs()
	{
		SocketAsyncEventArgs result = new SocketAsyncEventArgs();
		// UserToken stays null until ReceiveOrSendAsync stores the completion source of the
		// operation being started.
		result.UserToken = null;
		result.Completed += SocketAsyncOperationCompleted;
		return result;
	}

	private void ReceiveOrSendAsync(TaskCompletionSource<int> tcs, ArraySegment<byte> buffer, Func<Socket, SocketAsyncEventArgs, bool> operation, SocketAsyncEventArgs context)
	{
		byte[] array = buffer.Array;
		int offset = buffer.Offset;
		int count = buffer.Count;
		context.SetBuffer(array, offset, count);
		context.UserToken = tcs;
		// The Async socket methods return false when they completed synchronously, and in that
		// case Completed is not raised, so the handler runs here directly; true means the event
		// will fire later.
		if (!operation(socket, context))
		{
			SocketAsyncOperationCompleted(context, context);
		}
	}

	private void SocketAsyncOperationCompleted(object sender, SocketAsyncEventArgs e)
	{
		TaskCompletionSource<int> taskCompletionSource = null;
		Exception exception = null;
		int result = -1;
		bool flag = false;
		try
		{
			try
			{
				taskCompletionSource = (TaskCompletionSource<int>)e.UserToken;
				// A non-Success status becomes a SocketException with that code, for example
				// ConnectionReset gives error 10054, and the task faults even though
				// BytesTransferred is read.
				if (e.SocketError != SocketError.Success)
				{
					exception = new SocketException((int)e.SocketError);
				}
				result = e.BytesTransferred;
			}
			catch (ObjectDisposedException)
			{
				// A disposed args object makes the task canceled instead of faulted.
				flag = true;
			}
			catch (Exception ex)
			{
				exception = ex;
			}
		}
		finally
		{
			try
			{
				// The token is cleared before the task completes because a continuation running
				// inline may start the next operation and store its own source; clearing it
				// afterwards would wipe that source out.
				e.UserToken = null;
				if (!flag)
				{
					if (exception == null)
					{
						// A receive that returns 0 bytes completes with 0, which callers read as
						// end of stream.
						taskCompletionSource.TrySetResult(result);
					}
					else
					{
						taskCompletionSource.TrySetException(exception);
					}
				}
				else
				{
					taskCompletionSource.TrySetCanceled();
				}
			}
			catch (ObjectDisposedException exception2)
			{
				taskCompletionSource.TrySetException(exception2);
			}
			catch (Exception exception3)
			{
				taskCompletionSource.TrySetException(exception3);
			}
		}
	}

	private void DisposeOnce()
	{
		// Because disposed is set only after Dispose returns, a call that throws leaves the flag
		// false and a later call tries again.
		if (disposed)
		{
			return;
		}
		Dispose(disposing: true);
		disposed = true;
	}

	private Task ShutdownSendOnceAsync()
	{
		return executor.ExecuteAsync(ShutdownSend);
	}

	private async Task DisposeImplAsync()
	{
		try
		{
			await ShutdownSendOnceAsync().ConfigureAwait(false);
			// Sending is shut down before the socket and args are disposed, and every exception is
			// swallowed so Dispose and FlushAsync do not throw.
			await executor.ExecuteFinalAsync(DisposeCoreAsync).ConfigureAwait(false);
		}
		catch (Exception)
		{
		}
	}

	public override string ToString()
	{
		executor.Validate();
		return $"Channel Info: {executor}";
	}

	private static bool ReceiveAsync(Socket socket, SocketAsyncEventArgs receiveArgs)
	{
		return socket.ReceiveAsync(receiveArgs);
	}

	private static bool SendAsync(Socket socket, SocketAsyncEventArgs sendArgs)
	{
		return socket.SendAsync(sendArgs);
	}

	Maybe<Rebex.Net.ISocket> ISocketHolder.SocketSource
	{
		get
		{
			// This channel wraps no Rebex socket, so it reports None here and exposes its Socket
			// only through NetSocketSource.
			return Maybe<Rebex.Net.ISocket>.None;
		}
	}

	Maybe<Socket> ISocketHolder.NetSocketSource
	{
		get
		{
			return (Maybe<Socket>)socket;
		}
	}

	private Task DisposeCoreAsync()
	{
		DisposeOnce();
		return TaskUtilities.Completed;
	}
}
