/*
 * Wraps a value together with an action that hands it back; Dispose runs that action at most once,
 * and Value throws ObjectDisposedException afterwards.
 */
using System;
using System.Threading;

internal class Pooled<T> : IDisposable
{
	private Action<T> returnAction;

	private readonly T value;

	public Pooled(T value, Action<T> returnAction)
	{
		if (returnAction == null)
		{
			throw new ArgumentNullException("returnAction");
		}
		this.returnAction = returnAction;
		this.value = value;
	}

	public T Value
	{
		get
		{
			if (returnAction == null)
			{
				throw new ObjectDisposedException(string.Format("Pooled<{0}>", typeof(T).FullName));
			}
			return value;
		}
	}

	public void Dispose()
	{
		// Swapping in null atomically means only one of several Dispose calls gets the action.
		Action<T> action = Interlocked.Exchange(ref returnAction, null);
		if (action != null)
		{
			action(value);
		}
	}
}
