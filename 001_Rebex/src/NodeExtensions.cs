using System;
using System.Threading.Tasks;

internal static class NodeExtensions
{
	/// <summary>
	/// Wraps the node in a <see cref="SurrogateNode{TIn}"/>.
	/// </summary>
	public static SurrogateNode<TIn> WithSurrogate<TIn> (this IPipelineStage<TIn, Unit> node,
		Func<Task> surrogateCompleteAction, Func<Exception, Task> surrogateFaultedAction,
		ErrorPropagation useSurrogateActions)
		=> new SurrogateNode<TIn> (node, surrogateCompleteAction, surrogateFaultedAction, useSurrogateActions);
}
