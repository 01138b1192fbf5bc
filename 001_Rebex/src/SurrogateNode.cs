/*
 * Wraps an inner stage and forwards data, linking, label and children to it, while keeping a
 * completion task of its own. Start reaches the inner node only when the startCalled gate's TrySet
 * succeeds. Stop and Fail first complete the wrapper's own task; then, if useSurrogateActions is
 * not set, they forward to the inner node, otherwise the matching surrogate action runs when the
 * surrogateActionCalled gate's TrySet succeeds, blocking the caller until it ends. RunAsync and
 * ContinueWhenDone feed the wrapper's own completion back into Stop or Fail.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Wraps a node and, once surrogate actions are requested, runs the
/// surrogate actions in place of stopping or failing the inner node.
/// </summary>
internal class SurrogateNode<TIn>
	: IPipelineStage<TIn, Unit>, IRequestHandler<TIn>, IOperation
{
	readonly IPipelineStage<TIn, Unit> innerNode;
	readonly ErrorPropagation startCalled;
	readonly Func<Task> surrogateCompleteAction;
	readonly Func<Exception, Task> surrogateFaultedAction;
	/// <summary>
	/// Supplied by the caller and read at each Stop or Fail rather than at construction, so setting
	/// it later switches later calls to the surrogate actions.
	/// </summary>
	readonly ErrorPropagation useSurrogateActions;
	/// <summary>
	/// One gate shared by Stop and Fail, so once either has run its surrogate action the other's is
	/// skipped, provided TrySet does not succeed twice.
	/// </summary>
	readonly ErrorPropagation surrogateActionCalled;

	public SurrogateNode (IPipelineStage<TIn, Unit> innerNode,
		Func<Task> surrogateCompleteAction,
		Func<Exception, Task> surrogateFaultedAction,
		ErrorPropagation useSurrogateActions)
	{
		if (innerNode == null)
			throw new ArgumentNullException ("innerNode");
		if (surrogateCompleteAction == null)
			throw new ArgumentNullException ("surrogateCompleteAction");
		if (surrogateFaultedAction == null)
			throw new ArgumentNullException ("surrogateFaultedAction");
		if (useSurrogateActions == null)
			throw new ArgumentNullException ("useSurrogateActions");

		this.innerNode = innerNode;
		this.surrogateCompleteAction = surrogateCompleteAction;
		this.surrogateFaultedAction = surrogateFaultedAction;
		this.useSurrogateActions = useSurrogateActions;
		this.Completion2 = new Counted<object> ();
		this.startCalled = new ErrorPropagation ();
		this.surrogateActionCalled = new ErrorPropagation ();
	}

	public Counted<object> Completion2 { get; private set; }

	public Task CompletionTask {
		get {
			return Completion2.Task;
		}
	}

	public void Attach (IRequestHandler<Unit> target)
	{
		innerNode.Attach (target);
	}

	public void Start ()
	{
		if (this.startCalled.TrySet ())
			this.innerNode.Start ();
	}

	public void Stop ()
	{
		Completion2.TrySetResult (null);
		if (!this.useSurrogateActions.IsSet) {
			this.innerNode.Stop ();
			return;
		}

		// Wait blocks the calling thread until the surrogate action's task has ended.
		if (this.surrogateActionCalled.TrySet ())
			AsyncHelper.Run (this.surrogateCompleteAction).Wait ();
	}

	public void Fail (Exception exception)
	{
		Completion2.TrySetException (exception);
		if (!this.useSurrogateActions.IsSet) {
			this.innerNode.Fail (exception);
			return;
		}

		if (this.surrogateActionCalled.TrySet ())
			AsyncHelper.Run (() => this.surrogateFaultedAction (exception)).Wait ();
	}

	public Task Execute (TIn value, ISessionContext context)
	{
		return innerNode.Execute (value, context);
	}

	public bool TryExecute (TIn value, ISessionContext context)
	{
		return innerNode.TryExecute (value, context);
	}

	/// <summary>
	/// Gets the children of the inner node.
	/// </summary>
	public IEnumerable<IOperation> Children {
		get {
			return innerNode.Children;
		}
	}

	/// <summary>
	/// Gets or sets the node label
	/// </summary>
	public string Label {
		get {
			return innerNode.Label;
		}
		set {
			innerNode.Label = value;
		}
	}

	/// <summary>
	/// Gets the completion task of the inner node.
	/// </summary>
	public Task Completion {
		get {
			// Differs from CompletionTask, which is the wrapper's own task completed by Stop or
			// Fail.
			return innerNode.Completion;
		}
	}

	public void ContinueWhenDone ()
	{
		if (CompletionTask.IsCompleted)
			PropagateCompletion ();
	}

	public async Task RunAsync ()
	{
		await TaskExtensions2.ConfigureAwait (AsyncHelper.Run (() => this.CompletionTask), false);
		this.PropagateCompletion ();
	}

	void PropagateCompletion ()
	{
		// A canceled task has a null Exception, so cancellation reaches Fail with null, while a
		// faulted task passes its AggregateException.
		if (CompletionTask.IsFaulted || CompletionTask.IsCanceled)
			Fail (CompletionTask.Exception);
		else
			Stop ();
	}
}
