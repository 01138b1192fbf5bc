/*
 * Turns a Rebex.Net.ISocket into an asynchronous channel by running each blocking Receive or Send
 * on a task from TaskUtilities.Run, while an OperationGate records reads and writes around each
 * call. CloseAsync only shuts down the sending side. FlushAsync and Dispose run the same operation
 * built from DisposeOnceAsync: shut down sending, then release the socket as the gate's final
 * step. Dispose blocks its caller until that finishes.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

internal sealed class RebexSocketChannel : ChannelBase, IAsyncStreamPipe, IAsyncReader, IChannelSession, IDisposable, IFlushable
{
	private const int S_INTERRUPTED = 10004;

	private const int S_SHUTEDOWN = 995;

	private const int S_WOULDBLOCK = 10035;

	private readonly Func<Task> disposeOperation;

	private readonly OperationGate<RebexSocketChannel> executor;

	private Rebex.Net.ISocket socket;

	public RebexSocketChannel(Rebex.Net.ISocket socket)
	{
		if (socket == null)
		{
			throw new ArgumentNullException("socket");
		}
		this.socket = socket;
		this.socket.Timeout = -1;
		executor = new OperationGate<RebexSocketChannel>();
		Func<Task> func = DisposeOnceAsync;
		disposeOperation = AsyncHelper.Build(func);
	}

	public void Dispose()
	{
		// FlushAsync does not flush data; it ends the channel, so Dispose waits here for the
		// shutdown and release to complete.
		FlushAsync().Wait();
	}

	public Task FlushAsync()
	{
		return disposeOperation();
	}

	public Task<int> ReadSomeAsync(ArraySegment<byte> buffer)
	{
		executor.Validate();
		// BeginRead runs before the task starts and EndRead runs in the finally block, so each
		// read is counted exactly once even when Receive throws.
		executor.BeginRead();
		return TaskUtilities.Run(delegate
		{
			try
			{
				return socket.Receive(buffer.Array, buffer.Offset, buffer.Count, SocketFlags.None);
			}
			catch (SocketException ex)
			{
				int num = SocketErrorHelper.GetErrorCode(ex);
				switch (num)
				{
				// These three error codes, and a disposed socket below, are reported as 0 bytes
				// read, so the caller sees them as end of stream rather than a fault; any other
				// socket error faults the returned task.
				case S_INTERRUPTED:
				case S_SHUTEDOWN:
				case S_WOULDBLOCK:
					return 0;
				default:
					throw;
				}
			}
			catch (ObjectDisposedException)
			{
				// Reached when the socket was released while this read was blocked, for example by
				// CloseSocketAsync during disposal.
				return 0;
			}
			finally
			{
				executor.EndRead();
			}
		});
	}

	public Task<int> WriteSegmentAsync(ArraySegment<byte> buffer)
	{
		executor.Validate();
		executor.ValidateWrite();
		executor.BeginWrite();
		return TaskUtilities.Run(delegate
		{
			try
			{
				// Exceptions from Send are not caught and fault the returned task, while EndWrite
				// still balances BeginWrite.
				return socket.Send(buffer.Array, buffer.Offset, buffer.Count, SocketFlags.None);
			}
			finally
			{
				executor.EndWrite();
			}
		});
	}

	public Task CloseAsync()
	{
		executor.Validate();
		return ShutdownSendOnceAsync();
	}

	public override string ToString()
	{
		executor.Validate();
		return $"Channel Info: {executor}";
	}

	private async Task DisposeOnceAsync()
	{
		try
		{
			// Sending is shut down before the socket is released; all errors are swallowed so
			// disposal never throws to Dispose or FlushAsync.
			await ShutdownSendOnceAsync().ConfigureAwait(false);
			await executor.ExecuteFinalAsync(CloseSocketAsync).ConfigureAwait(false);
		}
		catch (Exception)
		{
		}
	}

	private Task ShutdownSendOnceAsync()
	{
		return executor.ExecuteAsync(ShutdownSendCoreAsync);
	}

	private Task CloseSocketAsync()
	{
		// Exchange takes the socket and clears the field in one atomic step, so only one caller
		// ever closes it; later calls find null and finish at once.
		Rebex.Net.ISocket current = Interlocked.Exchange(ref socket, null);
		if (current == null)
		{
			return TaskUtilities.Completed;
		}
		// Dispose is preferred when the socket implements IDisposable; otherwise Close releases
		// it.
		IDisposable disposable = current as IDisposable;
		if (disposable != null)
		{
			disposable.Dispose();
		}
		else
		{
			current.Close();
		}
		return TaskUtilities.Completed;
	}

	private Task ShutdownSendCoreAsync()
	{
		// Only the send direction is shut down, so data still arriving can be received.
		socket.Shutdown(SocketShutdown.Send);
		return TaskUtilities.Completed;
	}
}
