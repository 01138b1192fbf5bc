/*
 * Queues work on the .NET thread pool and returns whether queuing succeeded.
 */
using System;
using System.Threading;

internal class ThreadPoolQueue
{
	public static bool QueueAction(Action action)
	{
		return ThreadPool.QueueUserWorkItem(delegate
		{
			// Any exception from action is swallowed, so it cannot escape onto the pool thread.
			try
			{
				action();
			}
			catch
			{
			}
		});
	}

	public static bool QueueCallback(WaitCallback callback)
	{
		return QueueCallbackWithState(callback, null);
	}

	public static bool QueueCallbackWithState(WaitCallback callback, object state)
	{
		return ThreadPool.QueueUserWorkItem(callback, state);
	}
}
