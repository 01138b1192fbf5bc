using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

internal class HandshakeStateMachine : ISessionTable, IDisposable
{
	private readonly HashProvider hashProvider;

	private readonly ICertificateValidator certificateValidator;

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

	public HandshakeStateMachine(HandshakeServices services)
	{
		prfProvider = services.Transcripts.kjqt(new KeyDerivationService());
		hashService = services.SignatureVerifiers.kjqt(new HashServiceFactory());
		keyExchangeFactory = services.RandomSources.kjqt(new KeyExchangeFactory());
		hashProvider = services.Hashers.kjqt(new AeadCipherRegistry());
		keyScheduler = services.KeyScheduleFactories.kjqt(new KeyScheduleDeriver(prfProvider, keyExchangeFactory, hashService, hashProvider));
		privateKeyProvider = services.Alerts.kjqt(new AsymmetricKeyFactory());
		signatureVerifier = services.KeyExchanges.kjqt(new HandshakeFinishedService(prfProvider, hashService));
		certificateValidator = services.Ciphers.kjqt(new TlsCertificateHandler());
		messageRouter = services.CipherSuites.kjqt(CreateMessageRouter());
		recordProtocol = services.HandshakeBuilders.kjqt(new SessionTicketFactory(prfProvider, hashService, keyScheduler));
		signatureCreator = services.FinishedFactories.kjqt(new ResumptionSecretDeriver(hashService, prfProvider));
		stateFactories = new ConcurrentDictionary<CertificateProfile, Func<HandshakeConnectionStateBase, HandshakeConnectionStateBase>>(new Dictionary<CertificateProfile, Func<HandshakeConnectionStateBase, HandshakeConnectionStateBase>>
		{
			{ CertificateProfile.ywuz, (HandshakeConnectionStateBase previous) => new ClientHelloState(this, messageRouter, -1, new RandomBytesSource(), privateKeyProvider, recordProtocol, signatureCreator) },
			{ CertificateProfile.ywva, (HandshakeConnectionStateBase previous) => new ClientWaitForServerHelloState(this, previous, messageRouter, privateKeyProvider, hashService, keyScheduler, signatureCreator) },
			{ CertificateProfile.ywvb, (HandshakeConnectionStateBase previous) => new ClientWaitForEncryptedExtensionsState(this, previous, messageRouter) },
			{ CertificateProfile.ywvd, (HandshakeConnectionStateBase previous) => new FinishedState(this, messageRouter, previous) },
			{ CertificateProfile.ywve, (HandshakeConnectionStateBase previous) => new ServerHelloState(this, previous, messageRouter, CertificateProfile.ywve) },
			{ CertificateProfile.ywvf, (HandshakeConnectionStateBase previous) => new ServerCertificateState(this, previous, messageRouter, certificateValidator) },
			{ CertificateProfile.ywvc, (HandshakeConnectionStateBase previous) => new ClientWaitForFinishedState(this, previous, messageRouter, keyScheduler, signatureVerifier, certificateValidator) },
			{ CertificateProfile.ywvg, (HandshakeConnectionStateBase previous) => new ConnectedHandshakeState(this, previous, messageRouter, keyScheduler, certificateValidator, signatureVerifier, recordProtocol, hashService) },
			{ CertificateProfile.ywvh, (HandshakeConnectionStateBase previous) => new TlsServerHelloState(this, previous, messageRouter) }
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
		ClientHelloState clientHelloState = CreateState(null, CertificateProfile.ywuz) as ClientHelloState;
		clientHelloState.SetTimeoutSeconds(timeoutSeconds);
		clientHelloState.Logger = log;
		return clientHelloState;
	}

	public virtual IMessageTree AttachSession(IMessageTree state, CertificateProfile profile)
	{
		ThrowIfDisposed();
		return CreateState((HandshakeConnectionStateBase)state, profile);
	}

	public void Dispose()
	{
		if (!disposed)
		{
			Dispose(disposing: true);
			disposed = true;
		}
	}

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

	private IMessageTree CreateState(HandshakeConnectionStateBase previous, CertificateProfile profile)
	{
		stateFactories.TryGetValue(profile, out var value);
		return value(previous);
	}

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
