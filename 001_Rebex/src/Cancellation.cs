using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// One read or write request of a TLS data flow channel while it travels through the data flow nodes:
/// its buffer, its completion (the count of bytes, -1 when closed), its cancellation and timeout.
/// <see cref="RetryMode"/> tells the kind: <see cref="RetryMode.Custom"/> a message read request,
/// <see cref="RetryMode.Linear"/> a receive request, <see cref="RetryMode.Exponential"/> a send request.
/// </summary>
internal abstract class Cancellation : IRetryPolicy
{
	private readonly object sync = new object();

	private readonly List<Exception> errors = new List<Exception>();

	private readonly RetryMode mode;

	private readonly ByteSegment<byte> buffer;

	private readonly Counted<int> completion;

	private readonly int connectionId;

	private readonly int requestId;

	private readonly CancellationToken cancelToken;

	private readonly CancellationTokenSource cancellationSource;

	private readonly TimeSpan delay;

	private int pendingCount = 1;

	private int retryCount;

	private int flushed;

	private string progress = "Pending";

	protected Cancellation(RetryMode mode, ByteSegment<byte> buffer, int connectionId, int requestId, CancellationTokenSource cancellationSource)
		: this(mode, buffer, new Counted<int>(), connectionId, requestId, cancellationSource.Token, cancellationSource)
	{
	}

	protected Cancellation(RetryMode mode, ByteSegment<byte> buffer, Counted<int> completion, int connectionId, int requestId, CancellationToken cancelToken, CancellationTokenSource cancellationSource)
		: this(mode, buffer, completion, connectionId, requestId, cancelToken, cancellationSource, Timeout.InfiniteTimeSpan)
	{
	}

	protected Cancellation(RetryMode mode, ByteSegment<byte> buffer, Counted<int> completion, int connectionId, int requestId, CancellationToken cancelToken, CancellationTokenSource cancellationSource, TimeSpan delay)
	{
		if (completion == null)
		{
			throw new ArgumentNullException("completion");
		}
		if (cancellationSource == null)
		{
			throw new ArgumentNullException("cancellationSource");
		}
		this.mode = mode;
		this.buffer = buffer;
		this.completion = completion;
		this.connectionId = connectionId;
		this.requestId = requestId;
		this.cancelToken = cancelToken;
		this.cancellationSource = cancellationSource;
		this.delay = delay;
	}

	public RetryMode Mode => mode;

	/// <summary>The caller's buffer: the bytes to send, or where received bytes go (empty when the caller only waits for a record).</summary>
	public ByteSegment<byte> Buffer => buffer;

	public long Length => buffer.Count;

	public int ConnectionId => connectionId;

	public int RequestId => requestId;

	public CancellationToken CancelToken => cancelToken;

	public CancellationTokenSource CancellationSource => cancellationSource;

	/// <summary>The timeout of the request.</summary>
	public TimeSpan Delay => delay;

	public Task<int> ResultTask => completion.Task;

	public Maybe<Counted<int>> Completion => completion;

	/// <summary>True for a request that only waits for the next record (it has no buffer to fill), so any record completes it.</summary>
	public bool IsReady => buffer.IsEmpty;

	/// <summary>The number of handshake steps still expected for this request.</summary>
	public int PendingCount => Volatile.Read(ref pendingCount);

	public int RetryCount => Volatile.Read(ref retryCount);

	public int MaxRetries => PendingCount;

	public IEnumerable<Exception> Errors
	{
		get
		{
			lock (sync)
			{
				return errors.ToArray();
			}
		}
	}

	public Maybe<Exception> ErrorSource
	{
		get
		{
			lock (sync)
			{
				return errors.Count == 0 ? Maybe<Exception>.None : new Maybe<Exception>(errors[0]);
			}
		}
	}

	/// <summary>The record read for this request held more handshake messages: as many more steps are expected.</summary>
	public void AddPending(int count)
	{
		Interlocked.Add(ref pendingCount, count);
	}

	/// <summary>One of the expected handshake steps was handled.</summary>
	public void Release()
	{
		Interlocked.Decrement(ref pendingCount);
	}

	public void MarkDataReceived()
	{
		progress = "DataReceived";
	}

	public void MarkProcessed()
	{
		progress = "Processed";
	}

	public void Record(Either<Exception, int> outcome)
	{
		if (outcome == null)
		{
			throw new ArgumentNullException("outcome");
		}
		outcome.Match(error =>
		{
			Record(error);
			return 0;
		}, value =>
		{
			Record(value);
			return 0;
		});
	}

	public void Record(Exception error)
	{
		Handle(error);
		completion.TrySetException(error);
	}

	public void Record(int value)
	{
		completion.TrySetResult(value);
	}

	/// <summary>Notes an error met while the request was processed; the request completes when its outcome is recorded.</summary>
	public void Handle(Exception error)
	{
		if (error == null)
		{
			throw new ArgumentNullException("error");
		}
		lock (sync)
		{
			errors.Add(error);
		}
	}

	/// <summary>Gives the request up: its buffers go back, its state is cleared and its caller sees the first noted error, or a cancellation.</summary>
	public void Reset()
	{
		if (Volatile.Read(ref flushed) == 0)
		{
			Flush();
			FlushSegments();
		}
		ResetBuffer();
		ResetState();
		Exception error = ErrorSource.GetValueOrDefault();
		if (error != null)
		{
			completion.TrySetException(error);
		}
		else
		{
			completion.TrySetCanceled();
		}
	}

	public bool CanRetry()
	{
		return RetryCount < MaxRetries;
	}

	public int ComputeDelay(int attempt)
	{
		double milliseconds = delay == Timeout.InfiniteTimeSpan ? 0 : delay.TotalMilliseconds;
		switch (mode)
		{
			case RetryMode.Immediate:
				return 0;
			case RetryMode.Linear:
				return (int)Math.Min(int.MaxValue, milliseconds * attempt);
			case RetryMode.Exponential:
				return (int)Math.Min(int.MaxValue, milliseconds * Math.Pow(2, attempt));
			default:
				return (int)milliseconds;
		}
	}

	public int NextAttempt()
	{
		return Interlocked.Increment(ref retryCount);
	}

	public override string ToString()
	{
		return string.Format("{0} #{1}/{2} ({3}, {4}, {5} bytes)", GetType().Name, connectionId, requestId, mode, progress, buffer.Count);
	}

	/// <summary>Returns the pooled buffers of the request; overrides end with <see cref="MarkFlushed"/>.</summary>
	protected virtual void Flush()
	{
		MarkFlushed();
	}

	/// <summary>Returns the pooled buffers of the records collected for the request; overrides end with <see cref="MarkFlushed"/>.</summary>
	protected virtual void FlushSegments()
	{
		MarkFlushed();
	}

	protected virtual void ResetBuffer()
	{
	}

	protected virtual void ResetState()
	{
	}

	protected void MarkFlushed()
	{
		Interlocked.Exchange(ref flushed, 1);
	}
}
