/*
 * Lets code await a Task with a chosen context-capture setting; the struct is both the awaitable
 * and the awaiter, and each callback is routed through Task.ConfigureAwait.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>Awaits a <see cref="Task"/>, resuming on the captured context or not; it is its own awaitable.</summary>
internal struct TaskAwaiter : ICriticalNotifyCompletion
{
	private readonly Task task;

	private readonly bool continueOnCapturedContext;

	public TaskAwaiter(Task task, bool continueOnCapturedContext)
	{
		if (task == null)
		{
			throw new ArgumentNullException("task");
		}
		this.task = task;
		this.continueOnCapturedContext = continueOnCapturedContext;
	}

	/// <summary>
	/// True when the task has already finished, so await goes on at once without registering a
	/// continuation.
	/// </summary>
	public bool IsCompleted => task.IsCompleted;

	public TaskAwaiter GetAwaiter()
	{
		return this;
	}

	public void GetResult()
	{
		// Rethrows a faulted task's exception itself, not wrapped in an AggregateException.
		task.GetAwaiter().GetResult();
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
