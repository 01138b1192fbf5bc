/*
 * Describes one move of the handshake: the next state object, its profile, and any outgoing steps,
 * certificates, resumable session or cipher candidate. The overloads fill missing parts with Empty
 * or None and then chain to the full constructor.
 */
using System;
using Rebex.Net;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

internal partial class StateTransition
{
	public StateTransition(IMessageTree nextState, ByteSegment<HandshakeMessage> messages)
		: this(nextState, messages, Maybe<CertificateChain>.None)
	{
	}

	public StateTransition(IMessageTree nextState, ByteSegment<HandshakeMessage> messages, Maybe<CertificateChain> certificates)
		: this(nextState, messages, certificates, Maybe<TlsCipher>.None)
	{
	}

	public StateTransition(IMessageTree nextState)
		: this(nextState, Maybe<TlsCipher>.None)
	{
	}

	public StateTransition(IMessageTree nextState, Maybe<TlsCipher> cipherCandidates)
		: this(nextState, ByteSegment<HandshakeMessage>.Empty, Maybe<CertificateChain>.None, cipherCandidates)
	{
	}

	public StateTransition(IMessageTree nextState, Maybe<CertificateChain> certificates)
		: this(nextState, ByteSegment<HandshakeMessage>.Empty, certificates)
	{
	}

	public StateTransition(IMessageTree nextState, HandshakeMessage message)
		: this(nextState, message, Maybe<CertificateChain>.None)
	{
	}

	public StateTransition(IMessageTree nextState, ByteSegment<HandshakeStep> steps)
		: this(nextState, steps, Maybe<CertificateChain>.None, Maybe<ResumableSession>.None, Maybe<TlsCipher>.None)
	{
	}

	/// <summary>
	/// NextState and KeySchedules are read from nextState at construction. Later changes to that
	/// object's Owner or KeySchedule do not change this transition. A null Maybe argument is
	/// normalised to None, so readers never see a null Maybe.
	/// </summary>
	public StateTransition(IMessageTree nextState, ByteSegment<HandshakeStep> steps, Maybe<CertificateChain> certificates, Maybe<ResumableSession> tickets, Maybe<TlsCipher> cipherCandidates)
	{
		if (nextState == null)
		{
			throw new ArgumentNullException("nextState");
		}
		NextStateData = nextState;
		NextState = nextState.Owner;
		KeySchedules = nextState.KeySchedule;
		HandshakeSteps = steps;
		Certificates = ((certificates == null) ? Maybe<CertificateChain>.None : certificates);
		Tickets = ((tickets == null) ? Maybe<ResumableSession>.None : tickets);
		CipherCandidates = ((cipherCandidates == null) ? Maybe<TlsCipher>.None : cipherCandidates);
	}

	public StateTransition(IMessageTree nextState, Maybe<ResumableSession> tickets)
		: this(nextState, ByteSegment<HandshakeStep>.Empty, Maybe<CertificateChain>.None, tickets, Maybe<TlsCipher>.None)
	{
	}

	public StateTransition(IMessageTree nextState, ByteSegment<HandshakeStep> steps, Maybe<CertificateChain> certificates)
		: this(nextState, steps, certificates, Maybe<ResumableSession>.None, Maybe<TlsCipher>.None)
	{
	}

	public Maybe<ResumableSession> Tickets { get; private set; }

	public Maybe<TlsCipher> CipherCandidates { get; private set; }

	public CertificateProfile NextState { get; private set; }

	public IMessageTree NextStateData { get; private set; }

	public ByteSegment<HandshakeStep> HandshakeSteps { get; private set; }

	public Maybe<CipherSuiteDescriptor> KeySchedules { get; private set; }

	public Maybe<CertificateChain> Certificates { get; private set; }

	public override string ToString()
	{
		return $"NextState: {NextState}";
	}
}
