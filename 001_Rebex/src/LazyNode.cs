/*
 * Puts off building a pipeline stage until one of its members is first used. Every member reads
 * node.Value, so the first call of any of them, even reading Label, Children or Completion, runs
 * the Lazy factory. All later calls go to that same stage. The wrapper keeps no state of its own,
 * so the rules for ordering Attach, Start, Stop and Fail are those of the wrapped stage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>A dataflow node created on first use; every call goes to the created node.</summary>
internal sealed class LazyNode<TIn, TOut> : IPipelineStage<TIn, TOut>
{
	private readonly Lazy<IPipelineStage<TIn, TOut>> node;

	/// <summary>
	/// The Lazy is only stored here and its Value is not read, so creating the wrapper does not yet
	/// build the stage.
	/// </summary>
	public LazyNode(Lazy<IPipelineStage<TIn, TOut>> node)
	{
		if (node == null)
		{
			throw new ArgumentNullException("node");
		}
		this.node = node;
	}

	public IEnumerable<IOperation> Children => node.Value.Children;

	public string Label
	{
		get { return node.Value.Label; }
		set { node.Value.Label = value; }
	}

	public Task Completion => node.Value.Completion;

	public void Attach(IRequestHandler<TOut> next)
	{
		node.Value.Attach(next);
	}

	public Task Execute(TIn request, ISessionContext context)
	{
		return node.Value.Execute(request, context);
	}

	public bool TryExecute(TIn request, ISessionContext context)
	{
		return node.Value.TryExecute(request, context);
	}

	public void Start()
	{
		node.Value.Start();
	}

	public void Stop()
	{
		node.Value.Stop();
	}

	public void Fail(Exception exception)
	{
		node.Value.Fail(exception);
	}
}
