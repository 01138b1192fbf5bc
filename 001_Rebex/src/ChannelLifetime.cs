using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The life of a TLS data flow channel: started, running until its data flow completes, accepting upper
/// data while its sending side is open and it is not stopped, receiving until the peer closes, closing and disposing once.
/// </summary>
internal sealed class ChannelLifetime
{
	private readonly TaskCompletionSource<object> closed = new TaskCompletionSource<object>();

	private readonly TaskCompletionSource<object> disposed = new TaskCompletionSource<object>();

	private readonly Counted<int> closeNotifyCompletion = new Counted<int>();

	private readonly Gate sendGate = new Gate();

	private int starting;

	private int started;

	private int stopped;

	private int completed;

	private int sendClosed;

	private int receiveClosed;

	private int closing;

	private int disposing;

	private int isDisposed;

	public Task ClosedTask => closed.Task;

	public Task DisposedTask => disposed.Task;

	/// <summary>Completes when the close-notify alert of this side has been sent.</summary>
	public Counted<int> CloseNotifyCompletion => closeNotifyCompletion;

	/// <summary>Closed when a send timed out: nothing more is sent, not even a close-notify alert.</summary>
	public Gate SendGate => sendGate;

	public bool IsStarted => Volatile.Read(ref starting) != 0;

	public bool IsSendOpen => Volatile.Read(ref sendClosed) == 0;

	public bool IsReceiving => Volatile.Read(ref receiveClosed) == 0;

	private bool IsRunning => Volatile.Read(ref started) != 0 && Volatile.Read(ref completed) == 0;

	public bool TryStart()
	{
		return Interlocked.CompareExchange(ref starting, 1, 0) == 0;
	}

	public void MarkStarted()
	{
		Interlocked.Exchange(ref started, 1);
	}

	/// <summary>Stops taking upper data; the data flow keeps running until it is completed.</summary>
	public void Stop()
	{
		Interlocked.Exchange(ref stopped, 1);
	}

	public bool TryComplete()
	{
		return Interlocked.CompareExchange(ref completed, 1, 0) == 0;
	}

	public void MarkSendClosed()
	{
		Interlocked.Exchange(ref sendClosed, 1);
		if (Volatile.Read(ref receiveClosed) != 0)
			closed.TrySetResult(null);
	}

	public void MarkReceiveClosed()
	{
		Interlocked.Exchange(ref receiveClosed, 1);
		if (Volatile.Read(ref sendClosed) != 0)
			closed.TrySetResult(null);
	}

	public bool TryBeginClose()
	{
		return Interlocked.CompareExchange(ref closing, 1, 0) == 0;
	}

	public void MarkClosed()
	{
		Interlocked.Exchange(ref closing, 1);
		closed.TrySetResult(null);
	}

	public bool TryBeginDispose()
	{
		return Interlocked.CompareExchange(ref disposing, 1, 0) == 0;
	}

	public void MarkDisposed()
	{
		Interlocked.Exchange(ref isDisposed, 1);
		disposed.TrySetResult(null);
	}

	public void ThrowIfDisposed<T>(string message)
	{
		if (Volatile.Read(ref isDisposed) != 0)
		{
			throw new ObjectDisposedException(typeof(T).Name, message);
		}
	}

	public void ThrowIfNotRunning(Func<Exception, Exception> wrap)
	{
		if (!IsRunning)
		{
			throw wrap(new InvalidOperationException("The channel is not running."));
		}
	}

	public void ThrowIfNotAccepting(Func<Exception, Exception> wrap)
	{
		if (!IsRunning || Volatile.Read(ref stopped) != 0 || !IsSendOpen)
		{
			throw wrap(new InvalidOperationException("The channel does not accept data."));
		}
	}

	public void ThrowIfNoData(Func<Exception, Exception> wrap)
	{
		if (!IsReceiving || Volatile.Read(ref stopped) != 0)
		{
			throw wrap(new ChannelClosedException());
		}
	}

	/// <summary>A flag that is open until it is closed once.</summary>
	internal sealed class Gate
	{
		private int closed;

		public bool IsOpen => Volatile.Read(ref closed) == 0;

		public void Close()
		{
			Interlocked.Exchange(ref closed, 1);
		}
	}
}
