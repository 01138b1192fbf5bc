/*
 * Hands items from writers to readers. A write completes the oldest pending read directly, or
 * queues the item when no read is waiting; a read takes a queued item at once or leaves a pending
 * completion source. One lock guards both queues and the disposed flag, while completions are set
 * outside it. After Dispose, pending reads are cancelled, writes fail, and reads that find no
 * queued item are cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>The input queue of a dataflow node: writers add items, one reader awaits them in order.</summary>
internal sealed class ItemQueue<T> : IItemStream<T>
{
	private readonly object sync = new object();

	private readonly Queue<T> items = new Queue<T>();

	private readonly Queue<TaskCompletionSource<T>> readers = new Queue<TaskCompletionSource<T>>();

	private bool disposed;

	public Task WriteItemAsync(T item)
	{
		TaskCompletionSource<T> reader = null;
		lock (sync)
		{
			if (disposed)
			{
				TaskCompletionSource<object> failed = new TaskCompletionSource<object>();
				failed.SetException(new ObjectDisposedException(GetType().Name));
				return failed.Task;
			}
			while (readers.Count > 0)
			{
				TaskCompletionSource<T> candidate = readers.Dequeue();
				// Reads already completed, which here means cancelled, are dropped, so no item is
				// handed to them.
				if (!candidate.Task.IsCompleted)
				{
					reader = candidate;
					break;
				}
			}
			if (reader == null)
			{
				items.Enqueue(item);
			}
		}
		// A reader cancelled after leaving the lock rejects the result, and the write starts over
		// so the item is not lost.
		if (reader != null && !reader.TrySetResult(item))
		{
			// The reader was cancelled meanwhile: keep the item for the next one.
			return WriteItemAsync(item);
		}
		return Task.CompletedTask;
	}

	public Task<T> ReadItemAsync(CancellationToken cancellationToken)
	{
		TaskCompletionSource<T> reader;
		lock (sync)
		{
			// Queued items are still served after Dispose, because this check comes before the
			// disposed check.
			if (items.Count > 0)
			{
				TaskCompletionSource<T> ready = new TaskCompletionSource<T>();
				ready.SetResult(items.Dequeue());
				return ready.Task;
			}
			// Asynchronous continuations keep a writer's TrySetResult call from running the
			// reader's code on the writer's thread while it works.
			reader = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			if (disposed)
			{
				reader.SetCanceled();
				return reader.Task;
			}
			readers.Enqueue(reader);
		}
		if (cancellationToken.CanBeCanceled)
		{
			CancellationTokenRegistration registration = cancellationToken.Register(() => reader.TrySetCanceled());
			reader.Task.ContinueWith(t => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
		}
		return reader.Task;
	}

	public T[] ReadAllItems()
	{
		lock (sync)
		{
			T[] result = items.ToArray();
			items.Clear();
			return result;
		}
	}

	public void Dispose()
	{
		TaskCompletionSource<T>[] waiting;
		lock (sync)
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			waiting = readers.ToArray();
			readers.Clear();
		}
		foreach (TaskCompletionSource<T> reader in waiting)
		{
			reader.TrySetCanceled();
		}
	}
}
