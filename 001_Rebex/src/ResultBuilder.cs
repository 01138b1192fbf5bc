/*
 * Pairs a state with its outputs in a ChannelResult: FromSingle wraps one value in a one-element
 * array, and FromMany passes the sequence on as given.
 */
using System.Collections.Generic;

/// <summary>Builds <see cref="ChannelResult{TState, TOutput}"/> values.</summary>
internal static class ResultBuilder
{
	/// <summary>
	/// Type arguments come output first and state second, the reverse of ChannelResult's order.
	/// </summary>
	public static ChannelResult<TState, TOutput> FromSingle<TOutput, TState>(TState state, TOutput value)
	{
		return new ChannelResult<TState, TOutput>(state, new TOutput[] { value });
	}

	public static ChannelResult<TState, TOutput> FromMany<TOutput, TState>(TState state, IEnumerable<TOutput> values)
	{
		return new ChannelResult<TState, TOutput>(state, values);
	}
}
