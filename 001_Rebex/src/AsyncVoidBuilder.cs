/*
 * Builder with no result. It captures the SynchronizationContext current at Create and ignores
 * SetResult. On SetException it either posts a rethrow to that captured context or throws at once.
 */
using System;
using System.Security.Permissions;
using System.Threading;

#pragma warning disable 1591

[HostProtection(SecurityAction.LinkDemand, Synchronization = true, ExternalThreading = true)]
internal struct AsyncVoidBuilder
{
	private SynchronizationContext _context;

	public static AsyncVoidBuilder Create()
	{
		AsyncVoidBuilder that;
		// The context is read only here, so later changes to the current context do not change
		// where errors go.
		that._context = SynchronizationContext.Current;
		return that;
	}

	public void SetStateMachine(IChainable stateMachine)
	{
	}

	public void SetResult()
	{
	}

	public void SetException(Exception exception)
	{
		ExceptionHolder holder = new ExceptionHolder();
		holder.error = exception;

		if (this._context != null)
		{
			// The holder carries the exception into the posted callback, so the throw happens
			// later on the context rather than inside SetException.
			SendOrPostCallback callback = new SendOrPostCallback(holder.Rethrow);
			this._context.Post(callback, null);
		}
		else
		{
			throw holder.error;
		}
	}

	public void AwaitOnCompleted<T>(ref T stateMachine)
		where T : IChainable
	{
		stateMachine.Reset();
	}

	private sealed class ExceptionHolder
	{
		public Exception error;

		public void Rethrow(object state)
		{
			ExceptionHelper.PreserveAndThrow(this.error);
		}
	}
}
