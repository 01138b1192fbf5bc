using System;
using System.Threading.Tasks;

/// <summary>
/// An action node that runs a delegate with the session context for each value it receives.
/// </summary>
internal partial class ActionNode<TIn>
	: PropagatorBlockBase<TIn, Unit, object>
{
	readonly Func<TIn, ISessionContext, Task> action;

	protected override async Task<ChannelResult<object, Unit>>
		ProcessAsync (NodeInput<TIn> input, object state)
	{
		var current = input.Value;
		await TaskExtensions2.ConfigureAwait (this.action (current, input.Context), false);
		return ResultBuilder.FromSingle<Unit, object> (null, Unit.Default);
	}

	protected override bool AllowsLinking => true;
}
