/*
 * Typed form of the same scheme. Create makes a TaskCompletionSource<T>, SetResult completes it
 * with a value, SetException cancels or faults it, and AwaitOnCompleted calls the state machine's
 * Reset immediately.
 */
using System;
using System.Security.Permissions;
using System.Threading.Tasks;

#pragma warning disable 1591

[HostProtection(SecurityAction.LinkDemand, Synchronization = true, ExternalThreading = true)]
internal struct AsyncTaskBuilder2<T>
{
	private TaskCompletionSource<T> _source;

	public Task<T> Task
	{
		get { return this._source.Task; }
	}

	public static AsyncTaskBuilder2<T> Create()
	{
		AsyncTaskBuilder2<T> that;
		that = default(AsyncTaskBuilder2<T>);
		that._source = new TaskCompletionSource<T>();
		return that;
	}

	public void SetStateMachine(IChainable stateMachine)
	{
	}

	/// <summary>
	/// A second completion throws, because a TaskCompletionSource accepts only one outcome.
	/// </summary>
	public void SetResult(T result)
	{
		this._source.SetResult(result);
	}

	public void SetException(Exception exception)
	{
		if (exception is OperationCanceledException)
			this._source.SetCanceled();
		else
			this._source.SetException(exception);
	}

	public void AwaitOnCompleted<TStateMachine>(ref TStateMachine stateMachine)
		where TStateMachine : IChainable
	{
		stateMachine.Reset();
	}
}
