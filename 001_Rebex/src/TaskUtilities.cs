using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Cached completed tasks and thin wrappers over the task factory.
/// </summary>
internal static class TaskUtilities
{
	private static readonly Task<int> zeroTask = Task.FromResult(0);

	private static readonly Task<bool> trueTask = Task.FromResult(true);

	private static readonly Task<bool> falseTask = Task.FromResult(false);

	/// <summary>A task that has already completed successfully.</summary>
	public static Task CompletedTask
	{
		get { return zeroTask; }
	}

	/// <summary>The same as <see cref="CompletedTask"/>.</summary>
	public static Task Completed
	{
		get { return zeroTask; }
	}

	/// <summary>A completed task whose result is 0.</summary>
	public static Task<int> ZeroTask
	{
		get { return zeroTask; }
	}

	/// <summary>The same as <see cref="ZeroTask"/>.</summary>
	public static Task<int> ZeroResult
	{
		get { return zeroTask; }
	}

	/// <summary>A completed task whose result is true.</summary>
	public static Task<bool> gehx
	{
		get { return trueTask; }
	}

	/// <summary>A completed task whose result is false.</summary>
	public static Task<bool> gehy
	{
		get { return falseTask; }
	}

	public static Task<T> FromResult<T>(T value)
	{
		return Task.FromResult(value);
	}

	public static Task Delay(int millisecondsDelay)
	{
		return Task.Delay(millisecondsDelay);
	}

	public static Task WhenAll(Task[] tasks)
	{
		return Task.WhenAll(tasks);
	}

	/// <summary>
	/// Runs the function on the thread pool. A function that returns a task is not unwrapped:
	/// the result is then a task of a task (callers unwrap it themselves).
	/// </summary>
	public static Task<T> Run<T>(Func<T> function)
	{
		return Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
	}
}
