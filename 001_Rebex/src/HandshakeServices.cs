internal class HandshakeServices
{
	private static readonly HandshakeServices defaultInstance = new HandshakeServices();

	private Maybe<HashProvider> hashers;

	private Maybe<ICertificateValidator> ciphers;

	private Maybe<KeyExchangeFactory> randomSources;

	private Maybe<IHashProvider2> signatureVerifiers;

	private Maybe<IKeyScheduler> keyScheduleFactories;

	private Maybe<IPrfProvider> transcripts;

	private Maybe<IPrivateKeyProvider> alerts;

	private Maybe<ISignatureVerifier> keyExchanges;

	private Maybe<CipherSuite> cipherSuites;

	private Maybe<HandshakeStateStore> stateValidators;

	private Maybe<SessionTicketFactory> handshakeBuilders;

	private Maybe<ResumptionSecretDeriver> finishedFactories;

	public HandshakeServices()
	{
		Hashers = Maybe<HashProvider>.bais;
		Ciphers = Maybe<ICertificateValidator>.bais;
		RandomSources = Maybe<KeyExchangeFactory>.bais;
		SignatureVerifiers = Maybe<IHashProvider2>.bais;
		KeyScheduleFactories = Maybe<IKeyScheduler>.bais;
		Transcripts = Maybe<IPrfProvider>.bais;
		Alerts = Maybe<IPrivateKeyProvider>.bais;
		KeyExchanges = Maybe<ISignatureVerifier>.bais;
		CipherSuites = Maybe<CipherSuite>.bais;
		StateValidators = Maybe<HandshakeStateStore>.bais;
		FinishedFactories = Maybe<ResumptionSecretDeriver>.bais;
		HandshakeBuilders = Maybe<SessionTicketFactory>.bais;
	}

	public Maybe<HashProvider> Hashers
	{
		get
		{
			return hashers;
		}
		set
		{
			hashers = value;
		}
	}

	public Maybe<ICertificateValidator> Ciphers
	{
		get
		{
			return ciphers;
		}
		set
		{
			ciphers = value;
		}
	}

	public Maybe<KeyExchangeFactory> RandomSources
	{
		get
		{
			return randomSources;
		}
		set
		{
			randomSources = value;
		}
	}

	public Maybe<IHashProvider2> SignatureVerifiers
	{
		get
		{
			return signatureVerifiers;
		}
		set
		{
			signatureVerifiers = value;
		}
	}

	public Maybe<IKeyScheduler> KeyScheduleFactories
	{
		get
		{
			return keyScheduleFactories;
		}
		set
		{
			keyScheduleFactories = value;
		}
	}

	public Maybe<IPrfProvider> Transcripts
	{
		get
		{
			return transcripts;
		}
		private set
		{
			transcripts = value;
		}
	}

	public Maybe<IPrivateKeyProvider> Alerts
	{
		get
		{
			return alerts;
		}
		set
		{
			alerts = value;
		}
	}

	public Maybe<ISignatureVerifier> KeyExchanges
	{
		get
		{
			return keyExchanges;
		}
		set
		{
			keyExchanges = value;
		}
	}

	public Maybe<CipherSuite> CipherSuites
	{
		get
		{
			return cipherSuites;
		}
		set
		{
			cipherSuites = value;
		}
	}

	public Maybe<HandshakeStateStore> StateValidators
	{
		get
		{
			return stateValidators;
		}
		set
		{
			stateValidators = value;
		}
	}

	public Maybe<SessionTicketFactory> HandshakeBuilders
	{
		get
		{
			return handshakeBuilders;
		}
		set
		{
			handshakeBuilders = value;
		}
	}

	public Maybe<ResumptionSecretDeriver> FinishedFactories
	{
		get
		{
			return finishedFactories;
		}
		set
		{
			finishedFactories = value;
		}
	}

	public static HandshakeServices Default => defaultInstance;
}
