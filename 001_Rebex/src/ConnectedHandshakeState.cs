/*
 * Handles the handshake messages that can arrive once the TLS 1.3 connection is established:
 * NewSessionTicket, a post-handshake CertificateRequest, and KeyUpdate. Each BuildResult override
 * chains its steps with ObservableExtensions.SelectManyWithResult, so every step takes the
 * previous step's result and the chain ends in a StateTransition. The recorded handshake messages,
 * reached through GetMessagesOfType, are the shared state. Checks read them, resumable sessions
 * are built from them, and ProcessHandshakeMessage is called on each incoming message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

internal class ConnectedHandshakeState : HandshakeConnectionStateBase
{
	/// <summary>
	/// Post-Handshake Authentication is not allowed. ClientHello does not contain post_handshake_auth extension.
	/// </summary>
	private const string Message_Post_Handshake_Authentication_Not_Allowed = "Post-Handshake Authentication is not allowed. ClientHello does not contain post_handshake_auth extension.";

	/// <summary>
	/// CertificateRequest -  request context is not unique in the scope of connection.
	/// </summary>
	private const string Message_CertificateRequest_Context_Is_not_unique = "CertificateRequest -  request context is not unique in the scope of connection.";

	private readonly ICertificateValidator certificateValidator;

	private readonly ISignatureVerifier signatureVerifier;

	/// <summary>
	/// Points at CreateOriginalSessionData, so the session data is rebuilt from the recorded
	/// messages each time a ticket is protected.
	/// </summary>
	private readonly Func<OriginalSessionData> originalSessionDataFactory;

	private readonly IHashProvider2 hashProvider;

	private readonly IKeyScheduler keyScheduler;

	private readonly IRecordProtocol recordProtocol;

	public ConnectedHandshakeState(ISessionTable stateFactory, HandshakeConnectionStateBase previousState, CipherSuite serializer, IKeyScheduler keyScheduler, ICertificateValidator certificateValidator, ISignatureVerifier signatureVerifier, IRecordProtocol recordProtocol, IHashProvider2 hashProvider)
		: base(stateFactory, serializer, previousState, CertificateProfile.Profile8)
	{
		this.keyScheduler = keyScheduler;
		this.certificateValidator = certificateValidator;
		this.signatureVerifier = signatureVerifier;
		this.recordProtocol = recordProtocol;
		this.hashProvider = hashProvider;
		originalSessionDataFactory = CreateOriginalSessionData;
	}

	/// <summary>
	/// Records the ticket message first, then turns it into a ResumableSession that the transition
	/// carries.
	/// </summary>
	protected override Tls13Result<StateTransition> BuildResult(NewSessionTicketMessage message)
	{
		return ObservableExtensions.SelectManyWithResult(
			ProcessHandshakeMessage(message),
			unit => CreateResumableSession(message),
			(unit, session) => new StateTransition(this, session));
	}

	protected override Tls13Result<StateTransition> BuildResult(CertificateRequestMessage request)
	{
		// The cloned hash context is shared by the Certificate and CertificateVerify builders
		// below and is disposed when the method returns.
		using (IHashContext hashContext = HashService.GetValueOrDefault().Clone())
		{
			// The validation order is: post_handshake_auth was offered, the context is non-empty,
			// the context is unique, the signature_algorithms extension, certificate authorities,
			// and only then the request is recorded.
			Tls13Result<Unit> checks = ObservableExtensions.SelectManyWithResult(
				CheckPostHandshakeAuthAllowed(),
				unit => CertificateMessageChecks.CheckIsNonEmptyCertificateRequestContext(request),
				(previous, unit) => unit);
			checks = ObservableExtensions.SelectManyWithResult(
				checks,
				unit => CheckIsUniqueRequestContext(request),
				(previous, unit) => unit);
			checks = ObservableExtensions.SelectManyWithResult(
				checks,
				unit => CertificateMessageChecks.CheckSignatureAlgorithmsExtension(request),
				(previous, unit) => unit);
			checks = ObservableExtensions.SelectManyWithResult(
				checks,
				unit => CertificateMessageChecks.CheckCertificateAuthorities(request),
				(previous, unit) => unit);
			checks = ObservableExtensions.SelectManyWithResult(
				checks,
				unit => ProcessHandshakeMessage(request),
				(previous, unit) => unit);

			// Messages is a single list that both builder calls receive, and its contents become
			// the steps of the final transition.
			var context = ObservableExtensions.Select(checks, unit => new
			{
				Validator = ApplyExtensionPolicy(certificateValidator),
				Messages = new List<HandshakeStep>(),
				Keys = KeySchedule.GetValueOrDefault()
			});

			var certificates = ObservableExtensions.SelectManyWithResult(
				context,
				c => CertificateMessageChecks.BuildCertificateMessages(request, c.Keys, c.Messages, c.Validator, hashContext, this),
				(c, steps) => c);

			return ObservableExtensions.SelectManyWithResult(
				certificates,
				c => CertificateMessageChecks.BuildCertificateVerifyMessages(c.Messages, signatureVerifier, c.Keys, false, hashContext, this),
				(c, steps) => new StateTransition(this, c.Messages.ToArray()));
		}
	}

	protected override Tls13Result<StateTransition> BuildResult(KeyUpdateMessage message)
	{
		// CheckKeyUpdate's result is discarded, so the stored-message result is what flows on.
		Tls13Result<Unit> processed = ObservableExtensions.SelectManyWithResult(
			CheckKeyUpdate(message),
			unit => ProcessHandshakeMessage(message),
			(checkedUnit, storedUnit) => storedUnit);

		// The transition has either no steps or one KeyUpdate response step, depending on
		// CreateKeyUpdateResponse.
		return ObservableExtensions.SelectManyWithResult(
			processed,
			unit => CreateKeyUpdateResponse(message),
			(unit, response) => new StateTransition(this, MaybeExtensions.ToEnumerable(response).ToArray()));
	}

	private Tls13Result<ResumableSession> CreateResumableSession(NewSessionTicketMessage message)
	{
		// Encrypts the ticket data with the current key schedule, together with freshly built
		// OriginalSessionData.
		return recordProtocol.ProtectRecord(message.ToTicketData(), KeySchedule.GetValueOrDefault(), originalSessionDataFactory());
	}

	private OriginalSessionData CreateOriginalSessionData()
	{
		// The server chain comes from PendingAlert's session ticket secondary chain if one exists.
		// Otherwise the first recorded CertificateMessage is converted through the validator.
		CertificateChain serverChain = MaybeExtensions.Flatten(MaybeExtensions.Map(PendingAlert, ticket => ticket.SessionTicket.CertificatePair.SecondaryChain))
			.OrElse(() => certificateValidator.ToCertificateChain(GetMessagesOfType<CertificateMessage>().First().CertificateEntries))
			.GetValueOrDefault();

		// The last ClientHello is used, so after a retry the second ClientHello supplies the
		// server names.
		ClientHelloMessage clientHello = GetMessagesOfType<ClientHelloMessage>().Last();
		Extension serverNameExtension = clientHello.GetExtensions(ExtensionType.ServerName).SingleOrDefault();
		// If the ClientHello had no server_name extension, the session stores an empty name list.
		ByteSegment<ServerName2> serverNames = ByteSegment<ServerName2>.Empty;
		if (serverNameExtension != null)
		{
			serverNames = serverNameExtension.As<ServerNameExtension>().HostNames;
		}

		// The HelloRetryRequest is excluded so that the hash algorithm follows the cipher suite of
		// the real ServerHello.
		ServerHelloMessage serverHello = GetMessagesOfType<ServerHelloMessage>().SingleOrDefault(hello => !hello.IsRetryRequest);
		HashingAlgorithmId hashAlgorithm = hashProvider.GetAlgorithmId((CipherSuite2)serverHello.CipherSuite);

		// A client chain exists only when a single CertificateRequest was recorded; otherwise
		// clientChain stays empty.
		Maybe<CertificateChain> clientChain = MaybeExtensions.SelectMany(
			MaybeExtensions.Map(GetSingleMessageOfType<CertificateRequestMessage>(), certificateRequest => new
			{
				Request = certificateRequest,
				Validator = ApplyExtensionPolicy(certificateValidator)
			}),
			pair => CertificateMessageChecks.BuildCertificateChain(pair.Validator, pair.Request),
			(pair, chain) => chain);

		CertificateChainPair chains = new CertificateChainPair(clientChain, serverChain);
		return new OriginalSessionData(Length, chains, serverNames, hashAlgorithm);
	}

	private Tls13Result<Unit> CheckIsUniqueRequestContext(CertificateRequestMessage request)
	{
		byte[] requestContext = request.RequestContext.ToArray();
		// This runs before ProcessHandshakeMessage(request) in BuildResult. It compares the
		// request against CertificateRequests already returned by GetMessagesOfType, byte by byte.
		// For example, an earlier context {0x01} matching a new {0x01} gives illegal_parameter.
		if (GetMessagesOfType<CertificateRequestMessage>().Any(previous => ByteArrayHelper.AreEqual(previous.RequestContext.ToArray(), requestContext)))
		{
			return Tls13Error.IllegalParameterWithMessage("ClientConnectedState/checkIsUniqueRequestContext - " + Message_CertificateRequest_Context_Is_not_unique);
		}
		return Unit.Default;
	}

	private Tls13Result<Unit> CheckPostHandshakeAuthAllowed()
	{
		ClientHelloMessage clientHello = GetMessagesOfType<ClientHelloMessage>().Last();
		// TLS 1.3 lets a server send a post-handshake CertificateRequest only if the client
		// offered post_handshake_auth. Without it, the request is an unexpected_message.
		if (!clientHello.HasExtension(ExtensionType.PostHandshakeAuth))
		{
			return Tls13Error.UnexpectedMessageWithMessage("ClientConnectedState/checkPostHandshakeAuthAllowed - " + Message_Post_Handshake_Authentication_Not_Allowed);
		}
		return Unit.Default;
	}

	private Tls13Result<Maybe<HandshakeStep>> CreateKeyUpdateResponse(KeyUpdateMessage message)
	{
		// Only update_requested asks for a reply. update_not_requested gives None, so the
		// KeyUpdate transition has zero steps.
		if (message.UpdateRequest != KeyUpdateRequest.Requested)
		{
			return Maybe<HandshakeStep>.None;
		}
		return ObservableExtensions.Select(CreateKeyUpdateStep(), MaybeFactory.Some<HandshakeStep>);
	}

	private Tls13Result<HandshakeStep> CreateKeyUpdateStep()
	{
		// The reply is update_not_requested, so the peer does not answer it with another
		// KeyUpdate.
		var response = ObservableExtensions.Select(UpdateKeySchedule(), oldKeys => new
		{
			OldKeys = oldKeys,
			KeyUpdateResponse = new KeyUpdateMessage(KeyUpdateRequest.NotRequested)
		});

		var serialized = ObservableExtensions.SelectManyWithResult(
			response,
			pair => SerializeMessage(pair.KeyUpdateResponse),
			(pair, serializedMessage) => new { Pair = pair, SerializedKeyUpdate = serializedMessage });

		// The serialized reply is recorded. The step carries a clone of the pre-update application
		// keys, which matches TLS 1.3 sending KeyUpdate under the old traffic keys.
		return ObservableExtensions.SelectManyWithResult(
			serialized,
			item => ProcessHandshakeMessage(item.SerializedKeyUpdate),
			(item, unit) => new HandshakeStep(item.Pair.KeyUpdateResponse, item.Pair.OldKeys.Clone(), true));
	}

	private Tls13Result<CipherSuiteDescriptor> UpdateKeySchedule()
	{
		// The application secrets are read before KeySchedule is replaced, so oldKeys holds the
		// previous generation.
		Maybe<CipherSuiteDescriptor> oldKeys = GetSecrets(KeyKind.Application);
		KeySchedule = MaybeExtensions.Map(KeySchedule, keys => keyScheduler.CreateFinalSchedule(keys));
		return oldKeys.GetValueOrDefault();
	}

	private static Tls13Result<Unit> CheckKeyUpdate(KeyUpdateMessage message)
	{
		return Unit.Default;
	}
}
