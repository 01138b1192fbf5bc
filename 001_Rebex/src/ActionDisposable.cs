/*
 * Runs a stored action on the first Dispose only.
 */
using System;
using System.Threading;

/// <summary>
/// Runs an action when disposed, once.
/// </summary>
internal sealed class ActionDisposable : IDisposable
{
	private Action action;

	public ActionDisposable(Action action)
	{
		if (action == null)
			throw new ArgumentNullException("action");
		this.action = action;
	}

	public void Dispose()
	{
		// Exchanging to null lets only one of several racing Dispose calls get the action.
		Action current = Interlocked.Exchange(ref action, null);
		if (current != null)
			current();
	}
}
