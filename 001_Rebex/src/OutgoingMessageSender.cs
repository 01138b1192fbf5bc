/*
 * Builds a sender that writes each handshake message of a StateTransition to a TLS socket. Across
 * calls, a SendState tracks whether anything was sent, whether a ChangeCipherSpec record was
 * emitted, and which key schedules were last applied. SendFlightAsync sends the steps in order,
 * and before each one SendChangeCipherSpec emits one ChangeCipherSpec once a message has gone out.
 * When the transition's key schedules differ from the previous call's, the new keys travel with
 * the last message, or go through UpdateKeys when there are no messages. Sends are not awaited,
 * and faults are rethrown from their continuations.
 */
using System;
using System.Threading.Tasks;

internal static class OutgoingMessageSender
{
	public class SendState
	{
		private Maybe<CipherSuiteDescriptor> pendingSend;

		private bool isSent;

		private bool isComplete;

		public Maybe<CipherSuiteDescriptor> PendingSend
		{
			get
			{
				return pendingSend;
			}
			set
			{
				pendingSend = value;
			}
		}

		public bool IsSent
		{
			get
			{
				return isSent;
			}
			set
			{
				isSent = value;
			}
		}

		public bool IsComplete
		{
			get
			{
				return isComplete;
			}
			set
			{
				isComplete = value;
			}
		}

		public SendState()
		{
			IsSent = false;
			PendingSend = Maybe<CipherSuiteDescriptor>.None;
			IsComplete = false;
		}

		/// <summary>
		/// True only after a handshake message went out and before ChangeCipherSpec was sent. For
		/// example, at the first message IsSent is false, so no ChangeCipherSpec is sent; at the
		/// second, IsSent is true and IsComplete false, so it is sent once.
		/// </summary>
		public bool IsSendable()
		{
			if (IsComplete)
			{
				return false;
			}
			return IsSent;
		}
	}

	public static Func<StateTransition, SendState, Task<ChannelResult<SendState, StateTransition>>> CreateSender(ITlsSocket dataFlowChannel)
	{
		SendContext context = new SendContext();
		context.Channel = dataFlowChannel;
		if (context.Channel == null)
		{
			throw new ArgumentNullException("dataFlowChannel");
		}
		return context.SendFlightAsync;
	}

	private static void SendChangeCipherSpec(ITlsSocket channel, SendState state)
	{
		if (state.IsSendable())
		{
			// The record carries SingleByteBuffer.Default.Buffer and no key schedules.
			TaskExtensions2.ContinueWithAction(channel.SendAsync(new PayloadEnvelope((ArraySegment<byte>)SingleByteBuffer.Default.Buffer, ContentType2.ChangeCipherSpec), Maybe<CipherSuiteDescriptor>.None, Maybe<CipherSuiteDescriptor>.None), ObserveFault);
			state.IsComplete = true;
		}
	}

	private static bool KeysChanged(Maybe<CipherSuiteDescriptor> current, Maybe<CipherSuiteDescriptor> previous)
	{
		// Uses Maybe equality, so None compared with None counts as unchanged.
		return !current.Equals(previous);
	}

	private static bool IsLast(int count, int index)
	{
		return index == count - 1;
	}

	private static void ObserveFault(Task task)
	{
		if (task.IsFaulted)
		{
			TlsThrowHelper.ThrowUnwrapped(task.Exception);
		}
	}

	private sealed class SendContext
	{
		public ITlsSocket Channel;

		public Task<ChannelResult<SendState, StateTransition>> SendFlightAsync(StateTransition transition, SendState state)
		{
			// A null state on the first call starts with nothing sent and no pending keys.
			SendState sendState = state ?? new SendState();
			bool keysChanged = KeysChanged(transition.KeySchedules, sendState.PendingSend);
			int count = transition.HandshakeSteps.Count;
			for (int index = 0; index < count; index++)
			{
				HandshakeStep step = transition.HandshakeSteps[index];
				Maybe<CipherSuiteDescriptor> keySchedule = step.KeySchedule;
				step.MarkComplete();
				HandshakeMessage message = step.HandshakeMessage;
				bool isLast = IsLast(count, index);
				// Only the last message carries new keys, and only when they changed; with three
				// messages and changed keys, indexes 0 and 1 get None and index 2 gets
				// transition.KeySchedules.
				Maybe<CipherSuiteDescriptor> nextKeys = (isLast && keysChanged) ? transition.KeySchedules : Maybe<CipherSuiteDescriptor>.None;
				SendChangeCipherSpec(Channel, sendState);
				// The last flag is true only for the first message ever sent through this
				// SendState.
				TaskExtensions2.ContinueWithAction(Channel.SendAsync(new PayloadEnvelope(message.Body, ContentType2.Handshake, message, !sendState.IsSent), keySchedule, nextKeys), ObserveFault);
				sendState.IsSent = true;
				if (isLast)
				{
					// Clearing the flag keeps the UpdateKeys call below from also firing.
					keysChanged = false;
				}
			}
			// The flag is still true here only when HandshakeSteps is empty.
			if (keysChanged)
			{
				TaskExtensions2.ContinueWithAction(Channel.UpdateKeys(transition.KeySchedules), ObserveFault);
			}
			// Stored so that the next call compares against these keys.
			sendState.PendingSend = transition.KeySchedules;
			return TaskExtensions2.FromResult(ResultBuilder.FromSingle<StateTransition, SendState>(sendState, transition));
		}
	}
}
