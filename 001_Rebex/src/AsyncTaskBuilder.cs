/*
 * Completes an untyped Task on behalf of a state machine. Create makes a fresh
 * TaskCompletionSource, and Task exposes its task. SetResult or SetException then finishes that
 * task once. The AwaitOnCompleted overloads either call the state machine's Reset right away or
 * hand Reset to an awaiter as its continuation.
 */
using System;
using System.Security.Permissions;
using System.Threading.Tasks;

#pragma warning disable 1591

[HostProtection(SecurityAction.LinkDemand, Synchronization = true, ExternalThreading = true)]
internal struct AsyncTaskBuilder
{
	private TaskCompletionSource<object> _source;

	public Task Task
	{
		get { return this._source.Task; }
	}

	public static AsyncTaskBuilder Create()
	{
		AsyncTaskBuilder that;
		that = default(AsyncTaskBuilder);
		that._source = new TaskCompletionSource<object>();
		return that;
	}

	public void SetStateMachine(IChainable stateMachine)
	{
	}

	public void SetResult()
	{
		this._source.SetResult(null);
	}

	public void SetException(Exception exception)
	{
		// A cancellation exception yields a canceled task and the exception object itself is
		// dropped; any other exception faults the task.
		if (exception is OperationCanceledException)
			this._source.SetCanceled();
		else
			this._source.SetException(exception);
	}

	public void AwaitOnCompleted<T>(ref T stateMachine)
		where T : IChainable
	{
		stateMachine.Reset();
	}

	public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
		where TAwaiter : System.Runtime.CompilerServices.INotifyCompletion
		where TStateMachine : IChainable
	{
		// Converting to the interface boxes a struct state machine, so the continuation calls
		// Reset on that boxed copy, not on the caller's variable.
		IChainable resumed = stateMachine;
		awaiter.OnCompleted(resumed.Reset);
	}
}
