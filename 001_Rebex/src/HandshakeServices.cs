/// <summary>
/// Holds an optional override for each service a handshake state machine needs, with every slot
/// starting empty. HandshakeStateMachine reads each slot through ValueOr and builds its own default
/// for any slot still empty. The StateValidators slot is not read by the state machine constructor.
/// </summary>
internal class HandshakeServices
{
	/// <summary>
	/// One shared instance for the whole process. A setter called on it changes what every
	/// HandshakeStateMachine built with the parameterless constructor resolves from then on.
	/// </summary>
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

	/// <summary>
	/// Every slot starts as None, so a consumer falls back to its own default until a setter stores
	/// a value. The order of these assignments has no effect, because each one only writes its own
	/// field.
	/// </summary>
	public HandshakeServices()
	{
		Hashers = Maybe<HashProvider>.None;
		Ciphers = Maybe<ICertificateValidator>.None;
		RandomSources = Maybe<KeyExchangeFactory>.None;
		SignatureVerifiers = Maybe<IHashProvider2>.None;
		KeyScheduleFactories = Maybe<IKeyScheduler>.None;
		Transcripts = Maybe<IPrfProvider>.None;
		Alerts = Maybe<IPrivateKeyProvider>.None;
		KeyExchanges = Maybe<ISignatureVerifier>.None;
		CipherSuites = Maybe<CipherSuite>.None;
		StateValidators = Maybe<HandshakeStateStore>.None;
		FinishedFactories = Maybe<ResumptionSecretDeriver>.None;
		HandshakeBuilders = Maybe<SessionTicketFactory>.None;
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
		// The setter is private, so outside code can read this slot but cannot fill it.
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
