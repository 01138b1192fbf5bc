/*
 * Builds a function that processes each incoming handshake message against the current state and
 * checks the resulting target state against the descriptor's allowed transitions. CreateTransition
 * validates its arguments and keeps them in a TransitionContext. Each call then creates a
 * TransitionStep that holds the processing result and the state it started from. On an error
 * result, the state is moved to CertificateProfile.Profile9 and the error is passed on. On
 * success, the target state is returned if the transition is allowed; otherwise an internal error
 * replaces the result and the current state is moved to Profile9. The returned tasks are always
 * already completed.
 */
using System;
using System.Threading.Tasks;

internal static class HandshakeStateTransition
{
	/// <summary>
	/// {0} receives the initial state's Owner and {1} the target state's Owner.
	/// </summary>
	public const string TransitionErrorFormat = "Handshake transition is not allowed: Initial state {0} - target state {1}.";

	private static Func<Tls13Error, bool> errorPredicate;

	private static Func<HandshakeMessage, bool> messagePredicate;

	/// <summary>
	/// Only initialState and descriptor are checked here, and they are checked now rather than when
	/// the returned delegate runs; transitioner is first used on an error or disallowed-transition
	/// path.
	/// </summary>
	public static Func<HandshakeMessage, IMessageTree, Task<ChannelResult<IMessageTree, Tls13Result<StateTransition>>>> CreateTransition(IMessageTree initialState, ISessionTable transitioner, HandshakeStateStore descriptor)
	{
		TransitionContext context = new TransitionContext();
		context.InitialState = initialState;
		context.Transitioner = transitioner;
		context.Descriptor = descriptor;
		if (context.InitialState == null)
		{
			throw new ArgumentNullException("initialState");
		}
		if (context.Descriptor == null)
		{
			throw new ArgumentNullException("handshakeStateMachineDescriptor");
		}
		return context.TransitionAsync;
	}

	/// <summary>
	/// Returns true for any error result, and for a message whose header type is not
	/// ContentType.Internal2; it returns false only for an Internal2 message. The session argument
	/// is not read.
	/// </summary>
	public static bool IsNotFailed(Tls13Result<HandshakeMessage> result, ISessionContext session)
	{
		Func<Tls13Error, bool> obj = errorPredicate ?? IsError;
		Func<HandshakeMessage, bool> func = messagePredicate ?? IsNotMatchingMessage;
		return result.Match(obj, func);
	}

	/// <summary>
	/// Wraps a formatted Tls13Exception2 as an internal error typed as a StateTransition result;
	/// for example, owners A and B give "Initial state A - target state B."
	/// </summary>
	private static Tls13Result<StateTransition> CreateTransitionError(IMessageTree initialState, IMessageTree targetState)
	{
		string text = string.Format(TransitionErrorFormat, initialState.Owner, targetState.Owner);
		Tls13Exception2 value = new Tls13Exception2(text);
		Tls13Error fail = Tls13Error.InternalErrorFromException((Exception)value);
		return ObservableExtensions.CastToDeferred<StateTransition>(fail);
	}

	private static bool IsError(Tls13Error error)
	{
		return true;
	}

	private static bool IsNotMatchingMessage(HandshakeMessage message)
	{
		return message.Header.MessageType != ContentType.Internal2;
	}

	private sealed class TransitionContext
	{
		public IMessageTree InitialState;

		public ISessionTable Transitioner;

		public HandshakeStateStore Descriptor;

		public Task<ChannelResult<IMessageTree, Tls13Result<StateTransition>>> TransitionAsync(HandshakeMessage message, IMessageTree currentState)
		{
			TransitionStep step = new TransitionStep();
			step.Parent = this;
			// A null currentState marks the first message, so the captured InitialState is used.
			step.CurrentState = currentState ?? InitialState;
			step.Result = message.Process(step.CurrentState);
			// Match calls ResolveInitialState for an error and HandleTransitionResult for a
			// StateTransition.
			return TaskExtensions2.FromResult(step.Result.Match<ChannelResult<IMessageTree, Tls13Result<StateTransition>>>(step.ResolveInitialState, step.HandleTransitionResult));
		}

		private sealed class TransitionStep
		{
			public TransitionContext Parent;

			public Tls13Result<StateTransition> Result;

			public IMessageTree CurrentState;

			public ChannelResult<IMessageTree, Tls13Result<StateTransition>> ResolveInitialState(Tls13Error error)
			{
				IMessageTree state = CurrentState;
				// Skips AttachSession when the state is already owned by Profile9; the original
				// error result is returned unchanged either way.
				if (state.Owner != CertificateProfile.Profile9)
				{
					state = Parent.Transitioner.AttachSession(CurrentState, CertificateProfile.Profile9);
				}
				return ResultBuilder.FromSingle<Tls13Result<StateTransition>, IMessageTree>(state, Result);
			}

			public ChannelResult<IMessageTree, Tls13Result<StateTransition>> HandleTransitionResult(StateTransition transition)
			{
				IMessageTree target = transition.NextStateData;
				// Only an allowed target becomes the next state; it is paired with the successful
				// processing result.
				if (Parent.Descriptor.IsAllowed(CurrentState, target))
				{
					return ResultBuilder.FromSingle<Tls13Result<StateTransition>, IMessageTree>(target, Result);
				}
				Tls13Result<StateTransition> error = CreateTransitionError(CurrentState, target);
				// On a disallowed target, the state that moves on is the current one attached to
				// Profile9, not the target.
				IMessageTree failedState = Parent.Transitioner.AttachSession(CurrentState, CertificateProfile.Profile9);
				return ResultBuilder.FromSingle<Tls13Result<StateTransition>, IMessageTree>(failedState, error);
			}
		}
	}
}
