/*
 * Turns every accepted action and filter shape into one form: an action taking the item and an
 * ISessionContext, plus a two-argument predicate. It then chains to the last constructor, which
 * passes the predicate and state to the base.
 */
using System;
using System.Threading.Tasks;

/// <summary>The constructors of <see cref="ActionNode{TIn}"/> (its processing is in ActionNode.cs).</summary>
internal partial class ActionNode<TIn>
{
	/// <summary>
	/// The cast is needed because a bare null would fit both predicate overloads.
	/// </summary>
	public ActionNode(Func<TIn, Task> action, OpenState state)
		: this(Adapt(action), state, (Func<TIn, ISessionContext, bool>)null)
	{
	}

	public ActionNode(Func<TIn, Task> action, OpenState state, Func<TIn, ISessionContext, bool> predicate)
		: this(Adapt(action), state, predicate)
	{
	}

	public ActionNode(Func<TIn, Task> action, OpenState state, Func<TIn, bool> condition)
		: this(Adapt(action), state, condition)
	{
	}

	public ActionNode(Func<TIn, ISessionContext, Task> action, OpenState state)
		: this(action, state, (Func<TIn, ISessionContext, bool>)null)
	{
	}

	/// <summary>
	/// A condition that takes only the item is wrapped so that it ignores the context. A null
	/// condition stays null.
	/// </summary>
	public ActionNode(Func<TIn, ISessionContext, Task> action, OpenState state, Func<TIn, bool> condition)
		: this(action, state, condition == null ? null : new Func<TIn, ISessionContext, bool>((item, context) => condition(item)))
	{
	}

	public ActionNode(Func<TIn, ISessionContext, Task> action, OpenState state, Func<TIn, ISessionContext, bool> predicate)
		: base(predicate, state)
	{
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		this.action = action;
	}

	/// <summary>
	/// The check is made here because the wrapping lambda is never null, so the main constructor's
	/// null check could not catch a null action.
	/// </summary>
	private static Func<TIn, ISessionContext, Task> Adapt(Func<TIn, Task> action)
	{
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		return (item, context) => action(item);
	}
}
