using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Guards the operations of a channel of type <typeparamref name="T"/>: one read and one write at
/// a time, no write once the sending side was closed (<see cref="ExecuteAsync"/>), nothing once
/// the channel was disposed (<see cref="ExecuteFinalAsync"/>). Each of the two closing operations
/// runs once; later calls get the task of the first one.
/// </summary>
internal sealed class OperationGate<T>
{
	private readonly object syncRoot = new object();

	private int reading;

	private int writing;

	private Task closeTask;

	private Task finalTask;

	public void Validate()
	{
		if (Volatile.Read(ref finalTask) != null)
			throw new ObjectDisposedException(typeof(T).Name);
	}

	public void ValidateWrite()
	{
		if (Volatile.Read(ref closeTask) != null)
			throw new InvalidOperationException("Cannot write to a channel whose sending side was closed.");
	}

	public void BeginRead()
	{
		if (Interlocked.CompareExchange(ref reading, 1, 0) != 0)
			throw new InvalidOperationException("Another read operation is pending.");
	}

	public void EndRead()
	{
		Interlocked.Exchange(ref reading, 0);
	}

	public void BeginWrite()
	{
		if (Interlocked.CompareExchange(ref writing, 1, 0) != 0)
			throw new InvalidOperationException("Another write operation is pending.");
	}

	public void EndWrite()
	{
		Interlocked.Exchange(ref writing, 0);
	}

	public Task ExecuteAsync(Func<Task> operation)
	{
		lock (syncRoot)
		{
			if (closeTask == null)
				closeTask = Run(operation);
			return closeTask;
		}
	}

	public Task ExecuteFinalAsync(Func<Task> operation)
	{
		lock (syncRoot)
		{
			if (finalTask == null)
				finalTask = Run(operation);
			return finalTask;
		}
	}

	public override string ToString()
	{
		return string.Format("{0}: reading={1}, writing={2}, send closed={3}, disposed={4}",
			typeof(T).Name, reading != 0, writing != 0, closeTask != null, finalTask != null);
	}

	private static Task Run(Func<Task> operation)
	{
		try
		{
			return operation();
		}
		catch (Exception ex)
		{
			TaskCompletionSource<bool> failed = new TaskCompletionSource<bool>();
			failed.SetException(ex);
			return failed.Task;
		}
	}
}
