/*
 * Every constructor ends in the last one, which hands the predicate, open state and targets to the
 * base and stores a transform taking the item, the state and the session context. Transforms
 * without a context parameter are wrapped by Adapt, which drops the context. A Func<TIn, bool>
 * condition is likewise wrapped into a predicate that ignores the context. For each input,
 * ProcessRequestAsync calls the stored transform with the input's value, the state it is given and
 * the input's own context.
 */
using System;
using System.Threading.Tasks;

/// <summary>A dataflow node that runs a transform for each input, threading a state from one input to the next.</summary>
internal class SequenceNode<TIn, TOut, TState> : PropagatorBlockBase<TIn, TOut, TState>
{
	private readonly Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform;

	/// <summary>
	/// The cast to the two-argument predicate type makes the chained call resolve to the predicate
	/// overload, passing a null predicate.
	/// </summary>
	public SequenceNode(Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform, OpenState state, params IRequestHandler<TOut>[] targets)
		: this(Adapt(transform), state, (Func<TIn, ISessionContext, bool>)null, targets)
	{
	}

	public SequenceNode(Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform, OpenState state, Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
		: this(Adapt(transform), state, predicate, targets)
	{
	}

	public SequenceNode(Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform, OpenState state, Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
		: this(Adapt(transform), state, condition, targets)
	{
	}

	public SequenceNode(Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform, OpenState state, params IRequestHandler<TOut>[] targets)
		: this(transform, state, (Func<TIn, ISessionContext, bool>)null, targets)
	{
	}

	/// <summary>
	/// A null condition stays null instead of becoming a wrapper that would call it.
	/// </summary>
	public SequenceNode(Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform, OpenState state, Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
		: this(transform, state, condition == null ? null : new Func<TIn, ISessionContext, bool>((item, context) => condition(item)), targets)
	{
	}

	public SequenceNode(Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform, OpenState state, Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
		: base(predicate, state, targets)
	{
		// Checked again here because the context-aware overloads reach this constructor without
		// going through Adapt.
		if (transform == null)
		{
			throw new ArgumentNullException("transform");
		}
		this.transform = transform;
	}

	protected override Task<ChannelResult<TState, TOut>> ProcessAsync(NodeInput<TIn> input, TState argument)
	{
		return ProcessRequestAsync(input, argument);
	}

	/// <summary>
	/// Virtual, so a derived node can change how each input is handled; this parameter receives the
	/// TState that ProcessAsync was given.
	/// </summary>
	protected virtual Task<ChannelResult<TState, TOut>> ProcessRequestAsync(NodeInput<TIn> input, TState context)
	{
		return transform(input.Value, context, input.Context);
	}

	private static Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> Adapt(Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform)
	{
		if (transform == null)
		{
			throw new ArgumentNullException("transform");
		}
		return (item, state, context) => transform(item, state);
	}
}
