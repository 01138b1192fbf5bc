/*
 * Constructors that turn plain handshake messages into handshake steps with no cipher suite
 * descriptor and no resumable session.
 */
using System.Linq;
using Rebex.Net;
using Rebex.Security.Certificates;

internal partial class StateTransition
{
	/// <summary>
	/// A transition that sends the messages unprotected (no key schedule), e.g. a ClientHello.
	/// </summary>
	public StateTransition(IMessageTree nextState, ByteSegment<HandshakeMessage> messages, Maybe<CertificateChain> certificates, Maybe<TlsCipher> cipherCandidates)
		: this(nextState, ToSteps(messages), certificates, Maybe<ResumableSession>.None, cipherCandidates)
	{
	}

	/// <summary>
	/// Wraps the single message in a one-element array and passes it to the constructor above.
	/// </summary>
	public StateTransition(IMessageTree nextState, HandshakeMessage message, Maybe<CertificateChain> certificates)
		: this(nextState, (ByteSegment<HandshakeMessage>)new HandshakeMessage[] { message }, certificates)
	{
	}

	private static ByteSegment<HandshakeStep> ToSteps(ByteSegment<HandshakeMessage> messages)
	{
		// A null or empty segment yields an empty step list, not a null one.
		if (messages.IsNull || messages.IsEmpty)
			return ByteSegment<HandshakeStep>.Empty;
		return messages.Select(message => new HandshakeStep(message, Maybe<CipherSuiteDescriptor>.None)).ToArray();
	}
}
