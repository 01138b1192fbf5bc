/*
 * Sets a ThreadLocal value for the current thread and resets it to default(T) on disposal.
 */
using System;
using System.Threading;

internal struct ThreadLocalScope<T> : IDisposable
{
	private readonly ThreadLocal<T> threadLocal;

	public ThreadLocalScope(T value, ThreadLocal<T> threadLocal)
	{
		this.threadLocal = threadLocal;
		threadLocal.Value = value;
	}

	void IDisposable.Dispose()
	{
		threadLocal.Value = default(T);
	}
}
