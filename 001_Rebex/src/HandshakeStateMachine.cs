/*
 * Builds the client handshake state graph from a set of services and hands out state objects on
 * request. The constructor resolves each service from HandshakeServices, falling back to a
 * built-in default, and records one factory per CertificateProfile. Each factory closes over the
 * resolved services and receives the previous state. CreateSession starts a handshake in the
 * Profile1 state, and AttachSession builds the state for any later profile from the current one.
 * After Dispose, both of these methods throw, and the services this object resolved are disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

internal class HandshakeStateMachine : ISessionTable, IDisposable
{
	private readonly HashProvider hashProvider;

	private readonly ICertificateValidator certificateValidator;

	/// <summary>
	/// Maps each profile to a factory that takes the previous state and returns the next one.
	/// Profile0 has no entry.
	/// </summary>
	private readonly ConcurrentDictionary<CertificateProfile, Func<HandshakeConnectionStateBase, HandshakeConnectionStateBase>> stateFactories;

	private readonly KeyExchangeFactory keyExchangeFactory;

	private readonly CipherSuite messageRouter;

	private readonly IHashProvider2 hashService;

	private readonly IKeyScheduler keyScheduler;

	private readonly IPrfProvider prfProvider;

	private readonly IPrivateKeyProvider privateKeyProvider;

	private readonly ISignatureVerifier signatureVerifier;

	private readonly IRecordProtocol recordProtocol;

	private readonly ISignatureCreator signatureCreator;

	private bool disposed;

	/// <summary>
	/// Assignment order matters here. The defaults for keyScheduler, signatureVerifier,
	/// recordProtocol and signatureCreator are built from fields assigned above them, so moving a
	/// line up would pass a null field into a default. Each fallback object is constructed before
	/// ValueOr runs, so it is created even when the slot holds a value.
	/// </summary>
	public HandshakeStateMachine(HandshakeServices services)
	{
		prfProvider = services.Transcripts.ValueOr(new KeyDerivationService());
		hashService = services.SignatureVerifiers.ValueOr(new HashServiceFactory());
		keyExchangeFactory = services.RandomSources.ValueOr(new KeyExchangeFactory());
		hashProvider = services.Hashers.ValueOr(new AeadCipherRegistry());
		keyScheduler = services.KeyScheduleFactories.ValueOr(new KeyScheduleDeriver(prfProvider, keyExchangeFactory, hashService, hashProvider));
		privateKeyProvider = services.Alerts.ValueOr(new AsymmetricKeyFactory());
		signatureVerifier = services.KeyExchanges.ValueOr(new HandshakeFinishedService(prfProvider, hashService));
		certificateValidator = services.Ciphers.ValueOr(new TlsCertificateHandler());
		messageRouter = services.CipherSuites.ValueOr(CreateMessageRouter());
		recordProtocol = services.HandshakeBuilders.ValueOr(new SessionTicketFactory(prfProvider, hashService, keyScheduler));
		signatureCreator = services.FinishedFactories.ValueOr(new ResumptionSecretDeriver(hashService, prfProvider));
		// The lambdas capture this and the service fields rather than copying them. Every state
		// built later shares the same service instances.
		stateFactories = new ConcurrentDictionary<CertificateProfile, Func<HandshakeConnectionStateBase, HandshakeConnectionStateBase>>(new Dictionary<CertificateProfile, Func<HandshakeConnectionStateBase, HandshakeConnectionStateBase>>
		{
			{ CertificateProfile.Profile1, (HandshakeConnectionStateBase previous) => new ClientHelloState(this, messageRouter, -1, new RandomBytesSource(), privateKeyProvider, recordProtocol, signatureCreator) },
			{ CertificateProfile.Profile2, (HandshakeConnectionStateBase previous) => new ClientWaitForServerHelloState(this, previous, messageRouter, privateKeyProvider, hashService, keyScheduler, signatureCreator) },
			{ CertificateProfile.Profile3, (HandshakeConnectionStateBase previous) => new ClientWaitForEncryptedExtensionsState(this, previous, messageRouter) },
			{ CertificateProfile.Profile5, (HandshakeConnectionStateBase previous) => new FinishedState(this, messageRouter, previous) },
			{ CertificateProfile.Profile6, (HandshakeConnectionStateBase previous) => new ServerHelloState(this, previous, messageRouter, CertificateProfile.Profile6) },
			{ CertificateProfile.Profile7, (HandshakeConnectionStateBase previous) => new ServerCertificateState(this, previous, messageRouter, certificateValidator) },
			{ CertificateProfile.Profile4, (HandshakeConnectionStateBase previous) => new ClientWaitForFinishedState(this, previous, messageRouter, keyScheduler, signatureVerifier, certificateValidator) },
			{ CertificateProfile.Profile8, (HandshakeConnectionStateBase previous) => new ConnectedHandshakeState(this, previous, messageRouter, keyScheduler, certificateValidator, signatureVerifier, recordProtocol, hashService) },
			{ CertificateProfile.Profile9, (HandshakeConnectionStateBase previous) => new TlsServerHelloState(this, previous, messageRouter) }
		});
		disposed = false;
	}

	public HandshakeStateMachine()
		: this(HandshakeServices.Default)
	{
	}

	public virtual IMessageTree CreateSession(int timeoutSeconds, ILogSink log)
	{
		if (log == null)
		{
			throw new ArgumentNullException("log");
		}
		ThrowIfDisposed();
		// Profile1 is mapped to a ClientHelloState factory, so the as-cast succeeds. There is no
		// previous state, so null is passed in.
		ClientHelloState clientHelloState = CreateState(null, CertificateProfile.Profile1) as ClientHelloState;
		clientHelloState.SetTimeoutSeconds(timeoutSeconds);
		clientHelloState.Logger = log;
		return clientHelloState;
	}

	public virtual IMessageTree AttachSession(IMessageTree state, CertificateProfile profile)
	{
		ThrowIfDisposed();
		// The cast throws InvalidCastException for an IMessageTree that does not derive from
		// HandshakeConnectionStateBase.
		return CreateState((HandshakeConnectionStateBase)state, profile);
	}

	/// <summary>
	/// The flag is set only after the cleanup finishes, so a second call does nothing.
	/// </summary>
	public void Dispose()
	{
		if (!disposed)
		{
			Dispose(disposing: true);
			disposed = true;
		}
	}

	/// <summary>
	/// The machine owns every service it resolved, including ones supplied through
	/// HandshakeServices. Those services are disposed here even if other machines share them, such
	/// as services set on HandshakeServices.Default.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			hashProvider.Dispose();
			certificateValidator.Dispose();
			keyExchangeFactory.Dispose();
			hashService.Dispose();
			keyScheduler.Dispose();
			prfProvider.Dispose();
			privateKeyProvider.Dispose();
			signatureVerifier.Dispose();
			recordProtocol.Dispose();
			signatureCreator.Dispose();
			stateFactories.Clear();
		}
	}

	protected virtual void ThrowIfDisposed()
	{
		if (disposed)
		{
			TlsThrowHelper.ThrowDisposed(GetType());
		}
	}

	/// <summary>
	/// There is no fallback for an unmapped profile. TryGetValue leaves value null, so invoking it
	/// throws NullReferenceException, for example when called with Profile0 or after Dispose has
	/// cleared the table.
	/// </summary>
	private IMessageTree CreateState(HandshakeConnectionStateBase previous, CertificateProfile profile)
	{
		stateFactories.TryGetValue(profile, out var value);
		return value(previous);
	}

	/// <summary>
	/// Builds one routing table from ContentType to a serializer and wraps it in a HandlerRouter.
	/// The table is copied into a ConcurrentDictionary first, so the router can be read from
	/// several threads.
	/// </summary>
	private static CipherSuite CreateMessageRouter()
	{
		Dictionary<ContentType, CipherSuite> dictionary = new Dictionary<ContentType, CipherSuite>
		{
			{
				ContentType.Certificate,
				new CertificateSerializer()
			},
			{
				ContentType.CertificateRequest,
				new CertificateRequestSerializer()
			},
			{
				ContentType.CertificateVerify,
				new KeyShareSerializer()
			},
			{
				ContentType.ClientHello,
				new ServerHelloSerializer()
			},
			{
				ContentType.ServerHello,
				new ClientHelloWriter()
			},
			{
				ContentType.EncryptedExtensions,
				new EncryptedExtensionsSerializer()
			},
			{
				ContentType.EndOfEarlyData,
				new EmptyMessageSerializer()
			},
			{
				ContentType.Finished,
				new FinishedSerializer()
			},
			{
				ContentType.KeyUpdate,
				new KeyShareWriter()
			},
			{
				ContentType.NewSessionTicket,
				new PskIdentityWriter()
			}
		};
		ConcurrentDictionary<ContentType, CipherSuite> cachedReadOnlyAlertDescriptions = new ConcurrentDictionary<ContentType, CipherSuite>(dictionary);
		return new HandlerRouter(cachedReadOnlyAlertDescriptions);
	}
}
