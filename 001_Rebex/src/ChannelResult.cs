using System.Collections.Generic;

/// <summary>What a dataflow node produced for one input: the values to pass on and the state for the next input.</summary>
internal sealed class ChannelResult<TState, TOutput>
{
	public ChannelResult(TState state, IEnumerable<TOutput> outputs)
	{
		State = state;
		Outputs = outputs ?? new TOutput[0];
	}

	public TState State { get; private set; }

	public IEnumerable<TOutput> Outputs { get; private set; }
}
