/*
 * Handles the server's Finished message on the client side of a TLS 1.3 handshake and turns it
 * into the next state transition. BuildResult chains a fixed series of steps, each built on the
 * value of the one before. The steps check the server's verify data, pass the message to
 * ProcessHandshakeMessage and add EndOfEarlyData when the server's extensions carry early data.
 * They then drop handshake secrets, create finished keys, build certificate and certificate-verify
 * messages, derive master secrets and attach the session. Several steps replace the shared
 * KeySchedule, so their order in the chain is the order in which the schedule changes.
 */
using System.Collections.Generic;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Certificates;

internal class ClientWaitForFinishedState : HandshakeConnectionStateBase
{
	public const string BadFinishedMessageText = "Bad server FinishedMessage.VerifyData.";

	/// <summary>
	/// signatureVerifier checks the server's verify data and is also handed to the
	/// certificate-verify builder. certificateValidator is wrapped by ApplyExtensionPolicy, and
	/// keyScheduler produces each replacement KeySchedule.
	/// </summary>
	private readonly ISignatureVerifier signatureVerifier;
	private readonly ICertificateValidator certificateValidator;
	private readonly IKeyScheduler keyScheduler;

	public ClientWaitForFinishedState(ISessionTable stateFactory, HandshakeConnectionStateBase previousState, CipherSuite serializer, IKeyScheduler keyScheduler, ISignatureVerifier signatureVerifier, ICertificateValidator certificateValidator)
		: base(stateFactory, serializer, previousState, CertificateProfile.Profile4)
	{
		this.keyScheduler = keyScheduler;
		this.signatureVerifier = signatureVerifier;
		this.certificateValidator = certificateValidator;
	}

	protected override Tls13Result<StateTransition> BuildResult(FinishedMessage input)
	{
		// This list is the one SendEndOfEarlyData may append to, and it reaches the
		// StateTransition copied by ToArray.
		var started = ObservableExtensions.Select(
			CheckServerFinished(input),
			unit => new { Messages = new List<HandshakeStep>() });

		var processed = ObservableExtensions.SelectManyWithResult(
			started,
			x => ProcessHandshakeMessage(input),
			(x, unit) => x);

		var withEarlyData = ObservableExtensions.SelectManyWithResult(
			processed,
			x => GetEarlyData(),
			(x, earlyData) => new { x.Messages, EarlyData = earlyData });

		var earlyDataEnded = ObservableExtensions.SelectManyWithResult(
			withEarlyData,
			x => SendEndOfEarlyData(x.Messages, x.EarlyData),
			(x, sent) => x.Messages);

		var secretsDropped = ObservableExtensions.SelectManyWithResult(
			earlyDataEnded,
			messages => DiscardHandshakeSecrets(),
			(messages, unit) => messages);

		var prepared = ObservableExtensions.Select(
			secretsDropped,
			messages => new
			{
				Messages = messages,
				CertificateRequest = GetSingleMessageOfType<CertificateRequestMessage>(),
				Validator = ApplyExtensionPolicy(certificateValidator),
				Secrets = GetSecrets(KeyKind.Resumption).Value
			});

		// Finished keys are created before both certificate builders run, and DeriveMasterSecrets
		// runs only after both have finished.
		var finishedKeysCreated = ObservableExtensions.SelectManyWithResult(
			prepared,
			x => CreateFinishedKeys(),
			(x, unit) => x);

		var withHash = ObservableExtensions.Select(
			finishedKeysCreated,
			x => new { x.Messages, x.CertificateRequest, x.Validator, x.Secrets, Hash = HashService.Value });

		var certificatesBuilt = ObservableExtensions.SelectManyWithResult(
			withHash,
			x => CertificateMessageChecks.BuildCertificateMessages(x.CertificateRequest, x.Secrets, x.Messages, x.Validator, x.Hash, this),
			(x, certificateMessages) => x);

		var verifyBuilt = ObservableExtensions.SelectManyWithResult(
			certificatesBuilt,
			x => CertificateMessageChecks.BuildCertificateVerifyMessages(x.Messages, signatureVerifier, x.Secrets, true, x.Hash, this),
			(x, verifyMessages) => x);

		var masterDerived = ObservableExtensions.SelectManyWithResult(
			verifyBuilt,
			x => DeriveMasterSecrets(),
			(x, unit) => x);

		var withTree = ObservableExtensions.Select(
			masterDerived,
			x => new { x.Messages, Tree = StateFactory.AttachSession(this, CertificateProfile.Profile8) });

		// The transition combines the tree from AttachSession, the collected messages as an array
		// and the optional certificate chain.
		return ObservableExtensions.SelectManyWithResult(
			withTree,
			x => GetCertificateChain(),
			(x, certificateChain) => new StateTransition(x.Tree, x.Messages.ToArray(), certificateChain));
	}

	private Tls13Result<Unit> DeriveMasterSecrets()
	{
		// The master schedule is derived from the current KeySchedule together with the transcript
		// hash service, and it replaces KeySchedule.
		KeySchedule = MaybeExtensions.SelectMany(KeySchedule, schedule => HashService, (schedule, hash) => keyScheduler.DeriveMasterSchedule(schedule, hash));
		return Unit.Default;
	}

	private Tls13Result<Maybe<CertificateChain>> GetCertificateChain()
	{
		// The chain is reached through PendingAlert's SessionTicket and then the primary chain of
		// its certificate pair.
		var sessions = MaybeExtensions.Select(PendingAlert, ticket => new { Ticket = ticket, Session = ticket.SessionTicket });
		return MaybeExtensions.SelectMany(sessions, x => x.Session.CertificatePair.PrimaryChain, (x, chain) => chain);
	}

	private Tls13Result<Unit> DiscardHandshakeSecrets()
	{
		// The handshake secrets are read before KeySchedule is replaced by the scheduler's result
		// without them.
		CipherSuiteDescriptor secrets = GetSecrets(KeyKind.Handshake).Value;
		KeySchedule = keyScheduler.DropHandshakeSecrets(secrets);
		return Unit.Default;
	}

	private Tls13Result<Unit> CheckServerFinished(FinishedMessage message)
	{
		ByteSegment<byte> verifyData = message.VerifyData;
		IHashContext hash = HashService.Value;
		MessagesHash digest = hash.Digest;
		CipherSuiteDescriptor keys = GetKeys(KeyKind.Handshake).Value;

		// The verify data is checked against the digest of the messages hashed so far, using the
		// handshake keys and the hash's algorithm. A mismatch returns a decrypt error instead of
		// Unit.
		if (!signatureVerifier.Verify(keys.Kdf.ResumptionSecret, digest, verifyData, hash.Algorithm))
		{
			return Tls13Error.DecryptErrorWithMessage("ClientWaitForFinishedState/checkServerFinished - Bad server FinishedMessage.VerifyData.");
		}

		return Unit.Default;
	}

	private Tls13Result<Unit> CreateFinishedKeys()
	{
		KeySchedule = MaybeExtensions.SelectMany(KeySchedule, schedule => HashService, (schedule, hash) => keyScheduler.CreateFinishedSchedule(schedule, hash));
		return Unit.Default;
	}

	private Tls13Result<List<HandshakeStep>> SendEndOfEarlyData(List<HandshakeStep> messages, EarlyDataExtension earlyData)
	{
		CipherSuiteDescriptor earlySecrets = GetSecrets(KeyKind.Early).Value;
		// Without early data nothing is added, and the list is returned as it came in.
		if (!earlyData.IsPresent)
		{
			earlySecrets.Clone().Dispose();
			return messages;
		}

		var endOfEarlyData = new EndOfEarlyDataMessage();
		// The EndOfEarlyData step is paired with the early secrets. Its serialized form then goes
		// through ProcessHandshakeMessage, and the same list is returned.
		messages.Add(new HandshakeStep(endOfEarlyData, earlySecrets, true));

		return ObservableExtensions.SelectManyWithResult(
			SerializeMessage(endOfEarlyData),
			message => ProcessHandshakeMessage(message),
			(message, unit) => messages);
	}

	private Tls13Result<EarlyDataExtension> GetEarlyData()
	{
		// Exactly one EncryptedExtensions message is expected from earlier in the handshake.
		// SingleOrDefault throws if it carries more than one EarlyData extension, and it yields
		// null when there is none.
		EncryptedExtensionsMessage encryptedExtensions = GetSingleMessageOfType<EncryptedExtensionsMessage>().Value;
		Extension extension = encryptedExtensions.GetExtensions(ExtensionType.EarlyData).SingleOrDefault();
		EarlyDataExtension earlyData = extension != null ? extension.As<EarlyDataExtension>() : default(EarlyDataExtension);
		return earlyData;
	}
}
