using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Holds a state of type <typeparamref name="TState"/> and runs transitions one at a time: each
/// transition gets the current state and a setter for the next one, and the next transition
/// starts once the task of the previous one has finished.
/// </summary>
internal sealed class StateMachine<TState>
{
	private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

	private TState state;

	public StateMachine(TState initialState)
	{
		state = initialState;
	}

	public Task RunAsync(Func<TState, Action<TState>, Task> transition)
	{
		return RunAsync<bool>(async (current, setState) =>
		{
			await transition(current, setState).ConfigureAwait(false);
			return true;
		});
	}

	public async Task<TResult> RunAsync<TResult>(Func<TState, Action<TState>, Task<TResult>> transition)
	{
		if (transition == null)
			throw new ArgumentNullException("transition");

		await gate.WaitAsync().ConfigureAwait(false);
		try
		{
			return await transition(state, SetState).ConfigureAwait(false);
		}
		finally
		{
			gate.Release();
		}
	}

	private void SetState(TState next)
	{
		state = next;
	}
}
