/*
 * Wraps a task so it can be awaited directly while passing the chosen context setting to every
 * continuation. The await sequence calls GetAwaiter, checks IsCompleted, registers through
 * OnCompleted or UnsafeOnCompleted, and finally reads GetResult.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>Awaits a <see cref="Task{T}"/>, resuming on the captured context or not; it is its own awaitable.</summary>
internal struct ValueAwaiter<T> : ICriticalNotifyCompletion
{
	private readonly Task<T> task;

	private readonly bool continueOnCapturedContext;

	public ValueAwaiter(Task<T> task, bool continueOnCapturedContext)
	{
		if (task == null)
		{
			throw new ArgumentNullException("task");
		}
		this.task = task;
		this.continueOnCapturedContext = continueOnCapturedContext;
	}

	public bool IsCompleted => task.IsCompleted;

	public ValueAwaiter<T> GetAwaiter()
	{
		return this;
	}

	public T GetResult()
	{
		// If the task faulted, this throws its first exception itself rather than an
		// AggregateException; if the task has not finished yet, the call blocks until it does.
		return task.GetAwaiter().GetResult();
	}

	public void OnCompleted(Action continuation)
	{
		task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().OnCompleted(continuation);
	}

	public void UnsafeOnCompleted(Action continuation)
	{
		task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().UnsafeOnCompleted(continuation);
	}
}
