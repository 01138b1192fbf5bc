/*
 * Builds pipeline stages from delegates so callers need not construct node types themselves.
 * Methods returning a Unit stage wrap an action in an ActionNode, and methods returning a TOut
 * stage wrap a state-passing transform in a SequenceNode along with the given targets. The names
 * read as flags: Context means the delegate also receives the ISessionContext, Predicate adds a
 * predicate of value and context, Condition adds a condition of the value only, Simple and Default
 * fix OpenState.Writing, and Result turns a plain Func<TIn, Task<TOut>> into a transform through
 * AdaptTaskFunc. The remaining methods build a logging stage and lazily created stages.
 */
using System;
using System.Threading.Tasks;
using Rebex;

internal static class NodeFactory
{
	/// <summary>
	/// One shared object used as the state half of every result that AdaptTaskFunc builds; the same
	/// instance is returned for every node and every call, since the adapted transforms never read
	/// their state.
	/// </summary>
	static readonly object resultToken = new object ();

	/// <summary>
	/// Each ActionNode method below only forwards its arguments: action and state go in unchanged,
	/// and the delegate's shape plus any extra predicate or condition decide which ActionNode
	/// constructor is reached.
	/// </summary>
	public static IPipelineStage<TIn, Unit> CreateNode<TIn> (Func<TIn, Task> action, OpenState state)
		=> new ActionNode<TIn> (action, state);

	/// <summary>
	/// The predicate takes both the value and the session context, unlike the Func&lt;TIn, bool&gt;
	/// condition of the Condition variants.
	/// </summary>
	public static IPipelineStage<TIn, Unit> CreateNodeWithPredicate<TIn> (Func<TIn, Task> action,
		Func<TIn, ISessionContext, bool> predicate, OpenState state)
		=> new ActionNode<TIn> (action, state, predicate);

	public static IPipelineStage<TIn, Unit> CreateNodeWithCondition<TIn> (Func<TIn, Task> action,
		OpenState state, Func<TIn, bool> condition)
		=> new ActionNode<TIn> (action, state, condition);

	public static IPipelineStage<TIn, Unit> CreateNodeWithContext<TIn> (Func<TIn, ISessionContext, Task> action,
		OpenState state)
		=> new ActionNode<TIn> (action, state);

	public static IPipelineStage<TIn, Unit> CreateNodeWithContextCondition<TIn> (Func<TIn, ISessionContext, Task> action,
		OpenState state, Func<TIn, bool> condition)
		=> new ActionNode<TIn> (action, state, condition);

	public static IPipelineStage<TIn, Unit> CreateNodeWithContextPredicate<TIn> (Func<TIn, ISessionContext, Task> action,
		OpenState state, Func<TIn, ISessionContext, bool> predicate)
		=> new ActionNode<TIn> (action, state, predicate);

	/// <summary>
	/// Same parameter types as CreateNodeWithPredicate with state and predicate in swapped order,
	/// and it makes the same ActionNode call.
	/// </summary>
	public static IPipelineStage<TIn, Unit> CreateNodeWithOptionsPredicate<TIn> (Func<TIn, Task> action,
		OpenState state, Func<TIn, ISessionContext, bool> predicate)
		=> new ActionNode<TIn> (action, state, predicate);

	/// <summary>
	/// The Simple methods fix the open state to OpenState.Writing and delegate to the matching
	/// method above, so they build the same node as calling that method with Writing.
	/// </summary>
	public static IPipelineStage<TIn, Unit> CreateSimpleNode<TIn> (Func<TIn, Task> action)
		=> CreateNode<TIn> (action, OpenState.Writing);

	public static IPipelineStage<TIn, Unit> CreateSimpleNodeWithPredicate<TIn> (Func<TIn, Task> action,
		Func<TIn, ISessionContext, bool> predicate)
		=> CreateNodeWithPredicate<TIn> (action, predicate, OpenState.Writing);

	public static IPipelineStage<TIn, Unit> CreateSimpleNodeWithCondition<TIn> (Func<TIn, Task> action,
		Func<TIn, bool> condition)
		=> CreateNodeWithCondition<TIn> (action, OpenState.Writing, condition);

	public static IPipelineStage<TIn, Unit> CreateSimpleContextNode<TIn> (Func<TIn, ISessionContext, Task> action)
		=> CreateNodeWithContext<TIn> (action, OpenState.Writing);

	public static IPipelineStage<TIn, Unit> CreateSimpleContextNodeWithCondition<TIn> (Func<TIn, ISessionContext, Task> action,
		Func<TIn, bool> condition)
		=> CreateNodeWithContextCondition<TIn> (action, OpenState.Writing, condition);

	public static IPipelineStage<TIn, Unit> CreateSimpleContextNodeWithPredicate<TIn> (Func<TIn, ISessionContext, Task> action,
		Func<TIn, ISessionContext, bool> predicate)
		=> CreateNodeWithContextPredicate<TIn> (action, OpenState.Writing, predicate);

	/// <summary>
	/// The transform receives the input and a TState and returns a ChannelResult pairing a next
	/// state with a TOut; targets is a params array, so it may be empty, and goes to SequenceNode
	/// as given.
	/// </summary>
	public static IPipelineStage<TIn, TOut> CreateChainedNode<TIn, TOut, TState> (
		Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform, OpenState state,
		params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, state, targets);

	public static IPipelineStage<TIn, TOut> CreateResultNode<TIn, TOut> (Func<TIn, Task<TOut>> transform,
		OpenState state, params IRequestHandler<TOut>[] targets)
	{
		// Adapts the stateless transform first, then fixes TState to object because the adapted
		// function ignores the state it gets and always returns resultToken.
		var adapted = AdaptTaskFunc<TIn, TOut> (transform);
		return CreateChainedNode<TIn, TOut, object> (adapted, state, targets);
	}

	public static IPipelineStage<TIn, TOut> CreateChainedNodeWithPredicate<TIn, TOut, TState> (
		Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform, OpenState state,
		Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, state, predicate, targets);

	public static IPipelineStage<TIn, TOut> CreateResultNodeWithPredicate<TIn, TOut> (Func<TIn, Task<TOut>> transform,
		OpenState state, Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
	{
		var adapted = AdaptTaskFunc<TIn, TOut> (transform);
		return CreateChainedNodeWithPredicate<TIn, TOut, object> (adapted, state, predicate, targets);
	}

	public static IPipelineStage<TIn, TOut> CreateChainedNodeWithCondition<TIn, TOut, TState> (
		Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform, OpenState state,
		Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, state, condition, targets);

	public static IPipelineStage<TIn, TOut> CreateResultNodeWithCondition<TIn, TOut> (Func<TIn, Task<TOut>> transform,
		OpenState state, Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
	{
		var adapted = AdaptTaskFunc<TIn, TOut> (transform);
		return CreateChainedNodeWithCondition<TIn, TOut, object> (adapted, state, condition, targets);
	}

	/// <summary>
	/// Context variants give the transform the ISessionContext as a third argument and otherwise
	/// match the overloads above.
	/// </summary>
	public static IPipelineStage<TIn, TOut> CreateChainedContextNode<TIn, TOut, TState> (
		Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform, OpenState state,
		params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, state, targets);

	public static IPipelineStage<TIn, TOut> CreateChainedContextNodeWithPredicate<TIn, TOut, TState> (
		Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform, OpenState state,
		Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, state, predicate, targets);

	public static IPipelineStage<TIn, TOut> CreateChainedContextNodeWithCondition<TIn, TOut, TState> (
		Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform, OpenState state,
		Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, state, condition, targets);

	/// <summary>
	/// Default methods fix OpenState.Writing; the chained ones construct SequenceNode directly,
	/// while the result ones adapt the transform and then go through a chained method.
	/// </summary>
	public static IPipelineStage<TIn, TOut> CreateDefaultChainedNode<TIn, TOut, TState> (
		Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform,
		params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, OpenState.Writing, targets);

	public static IPipelineStage<TIn, TOut> CreateDefaultResultNode<TIn, TOut> (Func<TIn, Task<TOut>> transform,
		params IRequestHandler<TOut>[] targets)
	{
		var adapted = AdaptTaskFunc<TIn, TOut> (transform);
		return CreateChainedNode<TIn, TOut, object> (adapted, OpenState.Writing, targets);
	}

	public static IPipelineStage<TIn, TOut> CreateDefaultChainedNodeWithPredicate<TIn, TOut, TState> (
		Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform,
		Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, OpenState.Writing, predicate, targets);

	public static IPipelineStage<TIn, TOut> CreateDefaultResultNodeWithPredicate<TIn, TOut> (Func<TIn, Task<TOut>> transform,
		Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
	{
		var adapted = AdaptTaskFunc<TIn, TOut> (transform);
		return CreateDefaultChainedNodeWithPredicate<TIn, TOut, object> (adapted, predicate, targets);
	}

	public static IPipelineStage<TIn, TOut> CreateDefaultChainedNodeWithCondition<TIn, TOut, TState> (
		Func<TIn, TState, Task<ChannelResult<TState, TOut>>> transform,
		Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, OpenState.Writing, condition, targets);

	public static IPipelineStage<TIn, TOut> CreateDefaultResultNodeWithCondition<TIn, TOut> (Func<TIn, Task<TOut>> transform,
		Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
	{
		var adapted = AdaptTaskFunc<TIn, TOut> (transform);
		return CreateDefaultChainedNodeWithCondition<TIn, TOut, object> (adapted, condition, targets);
	}

	public static IPipelineStage<TIn, TOut> CreateDefaultChainedContextNode<TIn, TOut, TState> (
		Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform,
		params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, OpenState.Writing, targets);

	public static IPipelineStage<TIn, TOut> CreateDefaultChainedContextNodeWithPredicate<TIn, TOut, TState> (
		Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform,
		Func<TIn, ISessionContext, bool> predicate, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, OpenState.Writing, predicate, targets);

	public static IPipelineStage<TIn, TOut> CreateDefaultChainedContextNodeWithCondition<TIn, TOut, TState> (
		Func<TIn, TState, ISessionContext, Task<ChannelResult<TState, TOut>>> transform,
		Func<TIn, bool> condition, params IRequestHandler<TOut>[] targets)
		=> new SequenceNode<TIn, TOut, TState> (transform, OpenState.Writing, condition, targets);

	/// <summary>
	/// Creates a node that writes each value it receives to the specified log.
	/// </summary>
	public static IPipelineStage<object, Unit> CreateLoggingNode (ILogSink logger)
	{
		// The action ignores the context and always returns an already completed task, so all its
		// work is done synchronously within the call.
		return CreateSimpleNode<object> (value => {
			try {
				// A null value makes ToString throw; that or any other exception from this debug
				// write is caught and written to the same logger at error level, and only an
				// exception from the error write itself leaves the delegate.
				logger.Write (LogLevel.Debug, "TLS", value.ToString ());
			} catch (Exception ex) {
				logger.Write (LogLevel.Error, "TLS", ex.ToString ());
			}
			return TaskUtilities.CompletedTask;
		});
	}

	/// <summary>
	/// The caller supplies the Lazy, so its thread-safety mode and factory are whatever the caller
	/// chose.
	/// </summary>
	public static IPipelineStage<TIn, TOut> CreateLazyNode<TIn, TOut> (Lazy<IPipelineStage<TIn, TOut>> lazyNode)
		=> new LazyNode<TIn, TOut> (lazyNode);

	public static IPipelineStage<TIn, TOut> CreateDeferredNode<TIn, TOut> (Func<IPipelineStage<TIn, TOut>> creatorFunc)
	{
		// Checked here so the exception names this parameter rather than one from the Lazy
		// constructor.
		if (creatorFunc == null)
			throw new ArgumentNullException ("creatorFunc");
		// The Lazy uses the default thread-safe mode, so creatorFunc runs at most once even if
		// several threads read its value together.
		return new LazyNode<TIn, TOut> (new Lazy<IPipelineStage<TIn, TOut>> (creatorFunc));
	}

	/// <summary>
	/// Turns Func&lt;TIn, Task&lt;TOut&gt;&gt; into the state-passing transform shape that
	/// SequenceNode takes. For example, a source that yields 5 for an input becomes a transform
	/// whose task yields a single result with resultToken as state and 5 as value; the incoming
	/// state argument is never read.
	/// </summary>
	internal static Func<TIn, object, Task<ChannelResult<object, TOut>>> AdaptTaskFunc<TIn, TOut> (Func<TIn, Task<TOut>> source)
	{
		// Because the lambda is async, an exception thrown synchronously by source is captured in
		// the returned task instead of escaping the call.
		return async (value, state) => {
			var result = await TaskExtensions2.ConfigureAwait2 (source (value), false);
			return ResultBuilder.FromSingle<TOut, object> (resultToken, result);
		};
	}
}
