/*
 * Builds the successive stages of a TLS 1.3-style key schedule, each returned as a read-only view
 * over a new KeySchedule. Schedule starts the early stage from a pre-shared key;
 * CreateHandshakeSchedule and CreateFinishedSchedule pass the previous base secret through a
 * Derived-label step and an extract, then expand client and server traffic secrets from the
 * transcript digest. DeriveMasterSchedule adds a resumption secret to an application stage, and
 * CreateFinalSchedule re-derives both traffic secrets with the update label. BuildSchedule turns a
 * secret pair into keys, IVs and two streams, parking one as pending at the handshake stage until
 * DropHandshakeSecrets promotes it. Each method disposes its hash instance before returning; only
 * the algorithm id is stored.
 */
using System;


internal partial class KeyScheduleDeriver : IKeyScheduler, System.IDisposable{

	/// <summary>
	/// Rejects a default role, an invalid PSK and a null hash context. With no PSK key bytes the
	/// input keying material becomes hashService.State zero bytes, for example 32 zero bytes for a
	/// State of 32, extracted under a pre-base secret zeroed from the same State.
	/// </summary>
	public CipherSuiteDescriptor Schedule(VerificationMode role, Ikm psk, IHashContext hashService){
		EnsureNotDisposed();
		if(role == default(VerificationMode)){
			throw new System.ArgumentException("role");
		}
		if(!psk.IsValid){
			throw new System.ArgumentException("psk");
		}
		if(hashService == null){
			throw new System.ArgumentNullException("hashService");
		}
		using(var hash = CreateHashAlgorithm(hashService)){
			var preBaseSecret = PreBaseSecret.CreateZeroed(hashService.State);
			var key = psk.Key;
			var ikm = key.IsEmpty ? new Ikm(new byte[hashService.State]) : psk;
			var baseSecret = new BaseSecret(deriver.ComputeMasterSecret(new KeyDerivationInput(preBaseSecret, ikm, hashService.State, hash)), HashingAlgorithmExtensions.GetHashInfo(hash));
			// The client early secret is expanded over the transcript Digest and the binder secret
			// over EmptyDigest; the early schedule has no streams, a default suite and default
			// server and resumption slots.
			var clientSecret = new ClientSecret(deriver.ComputePrf(new KeyDerivationRequest(baseSecret, Tls13Constants.ClientEarlyTrafficSecret, hashService.Digest, hash)), HashingAlgorithmExtensions.GetHashInfo(hash));
			var binderSecret = new BinderSecret(deriver.ComputePrf(new KeyDerivationRequest(baseSecret, Tls13Constants.ResBinderSecret, hashService.EmptyDigest, hash)), HashingAlgorithmIdExtensions.ToHashInfo(hash.Algorithm));
			return new KeySchedule(role, KeyKind.Early, Maybe<IMacStream>.None, Maybe<IHandshakeStream>.None, new TrafficSecrets(baseSecret, clientSecret, default(ServerSecret), binderSecret, default(ResumptionSecret)), hash.Algorithm, default(CipherSuite2)).CreateReadOnlyView();
		}
	}

	/// <summary>
	/// Accepts only an application-stage schedule. The resumption secret is expanded from the
	/// current base secret and hashService.Digest as it is at call time.
	/// </summary>
	public CipherSuiteDescriptor DeriveMasterSchedule(CipherSuiteDescriptor lastKeyScheduleResult, IHashContext hashService){
		EnsureNotDisposed();
		ValidateArguments(lastKeyScheduleResult, hashService);
		if(lastKeyScheduleResult.Transform != KeyKind.Application){
			throw new System.ArgumentException("lastKeyScheduleResult");
		}
		TrafficSecrets secrets = lastKeyScheduleResult.Kdf;
		using(var hash = GetHashAlgorithm(lastKeyScheduleResult.HashAlgorithm)){
			var resumptionSecret = new ResumptionSecret(deriver.ComputePrf(new KeyDerivationRequest(secrets.BaseSecret, Tls13Constants.ResMasterSecret, hashService.Digest, hash)), HashingAlgorithmExtensions.GetHashInfo(hash));
			// The new schedule reuses the previous Inputs and Outputs and has no pending slots;
			// the earlier secrets move over in order and the new resumption secret fills the last
			// slot.
			return new KeySchedule(lastKeyScheduleResult.Padding, KeyKind.Application, lastKeyScheduleResult.Inputs, lastKeyScheduleResult.Outputs, new TrafficSecrets(secrets.BaseSecret, secrets.ClientSecret, secrets.ResumptionSecret, secrets.ServerSecret, resumptionSecret), lastKeyScheduleResult.HashAlgorithm, lastKeyScheduleResult.Suite).CreateReadOnlyView();
		}
	}

	/// <summary>
	/// Only null checks apply to the previous schedule, not its stage. When a key holder is
	/// present, group must have a value, because group.Value throws InvalidOperationException on a
	/// null NamedGroup?.
	/// </summary>
	public CipherSuiteDescriptor CreateHandshakeSchedule(CipherSuiteDescriptor lastKeyScheduleResult, IHashContext hashService, Maybe<AsymmetricKeyHolder> keyHolder, NamedGroup? group, CipherSuite2 suite){
		EnsureNotDisposed();
		ValidateArguments(lastKeyScheduleResult, hashService);
		using(var hash = CreateHashAlgorithm(hashService)){
			var secrets = lastKeyScheduleResult.Kdf;
			// The previous base secret is first expanded with the Derived label over the empty
			// digest; that pre-base secret then keys either the key exchange or the zero-key
			// extract.
			var preBaseSecret = DerivePreBaseSecret(secrets.BaseSecret, hash, hashService);
			var baseSecret = new BaseSecret((PseudoRandomKey)keyHolder.Match(holder => DeriveSharedSecret(hashService, holder, group.Value, preBaseSecret), () => ExtractWithZeroKey(hashService, preBaseSecret, hash)), HashingAlgorithmExtensions.GetHashInfo(hash));
			return DeriveTrafficSchedule(new LabeledDerivationRequest(lastKeyScheduleResult, KeyKind.Handshake, hashService, suite, baseSecret, hash, Tls13Constants.ClientHandshakeTrafficSecret, Tls13Constants.ServerHandshakeTrafficSecret));
		}
	}

	/// <summary>
	/// Rejects stages other than Handshake and Resumption; a Resumption schedule is returned as is,
	/// so a second call gives back its input.
	/// </summary>
	public CipherSuiteDescriptor DropHandshakeSecrets(CipherSuiteDescriptor lastKeyScheduleResult){
		if(lastKeyScheduleResult == null){
			throw new System.ArgumentNullException("lastKeyScheduleResult");
		}
		if(lastKeyScheduleResult.Transform != KeyKind.Handshake && lastKeyScheduleResult.Transform != KeyKind.Resumption){
			throw new System.ArgumentException("lastKeyScheduleResult");
		}
		if(lastKeyScheduleResult.Transform == KeyKind.Resumption){
			return lastKeyScheduleResult;
		}
		bool isClient = lastKeyScheduleResult.Padding == VerificationMode.Client;
		TrafficSecrets secrets = lastKeyScheduleResult.Kdf;
		VerificationMode role = lastKeyScheduleResult.Padding;
		const KeyKind type = KeyKind.Resumption;
		// Promotes the stream BuildSchedule parked at the handshake stage: a client takes its
		// pending input stream from Secrets and keeps Outputs, and any other role keeps Inputs and
		// takes its pending output from Results. Binder and resumption slots are reset to
		// defaults.
		var inputs = isClient ? lastKeyScheduleResult.Secrets : lastKeyScheduleResult.Inputs;
		var outputs = isClient ? lastKeyScheduleResult.Outputs : lastKeyScheduleResult.Results;
		return new KeySchedule(role, type, inputs, outputs, new TrafficSecrets(secrets.BaseSecret, secrets.ClientSecret, secrets.ResumptionSecret, default(BinderSecret), default(ResumptionSecret)), lastKeyScheduleResult.HashAlgorithm, lastKeyScheduleResult.Suite).CreateReadOnlyView();
	}

	/// <summary>
	/// Uses the previous schedule's hash id and suite; the new base secret is an extract over
	/// hashService.State zero bytes, so no key exchange takes part, and both application traffic
	/// secrets are expanded from the current transcript digest.
	/// </summary>
	public CipherSuiteDescriptor CreateFinishedSchedule(CipherSuiteDescriptor lastKeyScheduleResult, IHashContext hashService){
		EnsureNotDisposed();
		ValidateArguments(lastKeyScheduleResult, hashService);
		using(var hash = GetHashAlgorithm(lastKeyScheduleResult.HashAlgorithm)){
			var preBaseSecret = DerivePreBaseSecret(lastKeyScheduleResult.Kdf.BaseSecret, hash, hashService);
			var baseSecret = new BaseSecret(deriver.ComputeMasterSecret(new KeyDerivationInput(preBaseSecret, new Ikm(new byte[hashService.State]), hashService.State, hash)), HashingAlgorithmExtensions.GetHashInfo(hash));
			return DeriveTrafficSchedule(new LabeledDerivationRequest(lastKeyScheduleResult, KeyKind.Application, hashService, lastKeyScheduleResult.Suite, baseSecret, hash, Tls13Constants.ClientApplicationTrafficSecret, Tls13Constants.ServerApplicationTrafficSecret));
		}
	}

	/// <summary>
	/// Keeps the base secret and replaces the ClientSecret and the value exposed as
	/// ResumptionSecret by one update step each, then rebuilds keys and streams at the application
	/// stage, where nothing is deferred.
	/// </summary>
	public CipherSuiteDescriptor CreateFinalSchedule(CipherSuiteDescriptor lastKeyScheduleResult){
		EnsureNotDisposed();
		TrafficSecrets secrets = lastKeyScheduleResult.Kdf;
		using(var hash = GetHashAlgorithm(lastKeyScheduleResult.HashAlgorithm)){
			var clientSecret = UpdateClientSecret(secrets.ClientSecret, hash);
			var serverSecret = UpdateServerSecret(secrets.ResumptionSecret, hash);
			return BuildSchedule(new DerivationRequest(lastKeyScheduleResult, KeyKind.Application, lastKeyScheduleResult.Suite, secrets.BaseSecret, hash), clientSecret, serverSecret);
		}
	}

	/// <summary>
	/// Only sets the flag; the injected providers are not disposed, and afterwards every method
	/// that calls EnsureNotDisposed refuses work.
	/// </summary>
	public void Dispose(){
		if(disposed){
			return;
		}
		disposed = true;
	}

	protected virtual void EnsureNotDisposed(){
		if(!disposed){
			return;
		}
		TlsThrowHelper.ThrowDisposed(GetType());
	}

	protected void DisposeCore(bool disposing){}

	/// <summary>
	/// Expands the secret with the traffic-update label and an empty context to the hash's own
	/// output size; with SHA-256 that is 32 bytes.
	/// </summary>
	private ClientSecret UpdateClientSecret(ClientSecret secret, Rebex.Security.Cryptography.HashingAlgorithm hash){
		var updated = deriver.ComputeVerifyData(new KeyDerivationRequest(secret, Tls13Constants.TrafficUpdateSecret, new HandshakeContext(ByteSegment<byte>.Empty), Rebex.Security.Cryptography.HashingAlgorithm.GetHashSize(hash.Algorithm).Value, hash));
		return new ClientSecret(updated, HashingAlgorithmExtensions.GetHashInfo(hash));
	}

	private ServerSecret UpdateServerSecret(ServerSecret secret, Rebex.Security.Cryptography.HashingAlgorithm hash){
		var updated = deriver.ComputeVerifyData(new KeyDerivationRequest(secret, Tls13Constants.TrafficUpdateSecret, new HandshakeContext(ByteSegment<byte>.Empty), Rebex.Security.Cryptography.HashingAlgorithm.GetHashSize(hash.Algorithm).Value, hash));
		return new ServerSecret(updated, HashingAlgorithmExtensions.GetHashInfo(hash));
	}

	/// <summary>
	/// Shared null checks for the chained stages; stage-specific checks stay in the callers.
	/// </summary>
	private static void ValidateArguments(CipherSuiteDescriptor lastKeyScheduleResult, IHashContext hashService){
		if(lastKeyScheduleResult == null){
			throw new System.ArgumentNullException("lastKeyScheduleResult");
		}
		if(hashService == null){
			throw new System.ArgumentNullException("hashService");
		}
	}

	/// <summary>
	/// Both traffic secrets come from the same base secret and transcript digest and differ only by
	/// label.
	/// </summary>
	private CipherSuiteDescriptor DeriveTrafficSchedule(LabeledDerivationRequest request){
		var hashInfo = HashingAlgorithmExtensions.GetHashInfo(request.Hash);
		var clientSecret = new ClientSecret(deriver.ComputePrf(new KeyDerivationRequest(request.BaseSecret, request.ClientLabel, request.Parameters.Digest, request.Hash)), hashInfo);
		var serverSecret = new ServerSecret(deriver.ComputePrf(new KeyDerivationRequest(request.BaseSecret, request.ServerLabel, request.Parameters.Digest, request.Hash)), hashInfo);
		return BuildSchedule(request, clientSecret, serverSecret);
	}

	/// <summary>
	/// Key length comes from the suite and IV length from its AEAD info, and each key and IV is
	/// expanded separately from its traffic secret. The role picks the builders: a client gets an
	/// encryptor in Inputs and a decryptor in Outputs, any other role a decryptor in Inputs and an
	/// encryptor in Outputs.
	/// </summary>
	private CipherSuiteDescriptor BuildSchedule(DerivationRequest request, ClientSecret clientSecret, ServerSecret serverSecret){
		CipherSuite2 suite = request.Version;
		var keyLength = transformProvider.GetKeyLength(request.Version);
		var hash = request.Hash;
		var clientKey = DeriveClientKey(clientSecret, keyLength, hash);
		var ivLength = transformProvider.GetAeadInfo(suite);
		var clientIv = DeriveClientIv(clientSecret, ivLength, hash);
		var serverKey = DeriveServerKey(serverSecret, keyLength, hash);
		var serverIv = DeriveServerIv(serverSecret, ivLength, hash);
		VerificationMode role = request.Schedule.Padding;
		bool isClient = role == VerificationMode.Client;
		var macStream = isClient ? CreateEncryptorMac(transformProvider, suite, clientKey, clientIv) : CreateDecryptorMac(transformProvider, suite, serverKey, serverIv);
		var handshakeStream = isClient ? CreateDecryptorStream(transformProvider, suite, serverKey, serverIv) : CreateEncryptorStream(transformProvider, suite, clientKey, clientIv);
		// At the handshake stage a client parks its Inputs stream, and any other role its Outputs
		// stream, in the pending slots for DropHandshakeSecrets to pick up; at other stages both
		// go straight into the active slots.
		bool deferMac = isClient && request.Stage == KeyKind.Handshake;
		bool deferHandshake = !isClient && request.Stage == KeyKind.Handshake;
		// The previous stage's value exposed as ServerSecret and its FinalSecret are carried into
		// the new bundle.
		TrafficSecrets previous = request.Schedule.Kdf;
		return new KeySchedule(role, request.Stage,
			deferMac ? Maybe<IMacStream>.None : MaybeFactory.Some(macStream),
			deferHandshake ? Maybe<IHandshakeStream>.None : MaybeFactory.Some(handshakeStream),
			deferMac ? MaybeFactory.Some(macStream) : Maybe<IMacStream>.None,
			deferHandshake ? MaybeFactory.Some(handshakeStream) : Maybe<IHandshakeStream>.None,
			new TrafficSecrets(request.BaseSecret, clientSecret, serverSecret, previous.ServerSecret, previous.FinalSecret), hash.Algorithm, request.Version).CreateReadOnlyView();
	}

	/// <summary>
	/// Each builder applies the IV right after creating the session, so the returned stream is
	/// already keyed and seeded; transformProvider is passed as the source to all four builders.
	/// </summary>
	private static IHandshakeStream CreateDecryptorStream(IGcmSessionSource source, CipherSuite2 suite, SigningKey key, CipherKey iv){
		var session = source.CreateDecryptorSession(suite, key);
		session.SetIv(iv);
		return session;
	}

	private static IHandshakeStream CreateEncryptorStream(ICbcSessionSource source, CipherSuite2 suite, EncryptionKey key, InitializationVector iv){
		var session = source.CreateEncryptorSession(suite, key);
		session.SetIv(iv);
		return session;
	}

	private static IMacStream CreateDecryptorMac(IEcdsaSessionSource source, CipherSuite2 suite, SigningKey key, CipherKey iv){
		var stream = source.CreateDecryptor(suite, key);
		stream.Complete(iv);
		return stream;
	}

	private static IMacStream CreateEncryptorMac(IRsaSessionSource source, CipherSuite2 suite, EncryptionKey key, InitializationVector iv){
		var stream = source.CreateEncryptor(suite, key);
		stream.Complete(iv);
		return stream;
	}

	private CipherKey DeriveServerIv(ServerSecret secret, PositiveSize size, Rebex.Security.Cryptography.HashingAlgorithm hash){return new CipherKey(ExpandIv(secret, hash, size), size);}

	private InitializationVector DeriveClientIv(ClientSecret secret, PositiveSize size, Rebex.Security.Cryptography.HashingAlgorithm hash){return new InitializationVector(ExpandIv(secret, hash, size), size);}

	private SigningKey DeriveServerKey(ServerSecret secret, DhKeySize keySize, Rebex.Security.Cryptography.HashingAlgorithm hash){return new SigningKey(ExpandKey(secret, hash, keySize), keySize);}

	private EncryptionKey DeriveClientKey(ClientSecret secret, DhKeySize keySize, Rebex.Security.Cryptography.HashingAlgorithm hash){return new EncryptionKey(ExpandKey(secret, hash, keySize), keySize);}

	/// <summary>
	/// Key and IV bytes come from the same expand call with an empty context and differ only by
	/// label and length; an IV size of 12 asks for exactly 12 bytes.
	/// </summary>
	private ByteSegment<byte> ExpandIv(Secret secret, Rebex.Security.Cryptography.HashingAlgorithm hash, PositiveSize size){return (ByteSegment<byte>)deriver.ComputeVerifyData(new KeyDerivationRequest(secret, Tls13Constants.IvSecret, new HandshakeContext(ByteSegment<byte>.Empty), (int)size, hash));}

	private ByteSegment<byte> ExpandKey(Secret secret, Rebex.Security.Cryptography.HashingAlgorithm hash, DhKeySize keySize){return (ByteSegment<byte>)deriver.ComputeVerifyData(new KeyDerivationRequest(secret, Tls13Constants.KeySecret, new HandshakeContext(ByteSegment<byte>.Empty), keySize.KeySizeInBytes, hash));}

	private Rebex.Security.Cryptography.HashingAlgorithm CreateHashAlgorithm(IHashContext hashService){
		return GetHashAlgorithm(hashService.Algorithm);
	}

	/// <summary>
	/// Every caller wraps the result in a using block, so the instance ends with that call.
	/// </summary>
	private Rebex.Security.Cryptography.HashingAlgorithm GetHashAlgorithm(Rebex.Security.Cryptography.HashingAlgorithmId algorithmId){
		return hashServiceProvider.GetAlgorithm(algorithmId);
	}

	/// <summary>
	/// Expands the previous base secret under the Derived label with the empty-transcript digest,
	/// giving the salt for the next extract.
	/// </summary>
	private PreBaseSecret DerivePreBaseSecret(BaseSecret baseSecret, Rebex.Security.Cryptography.HashingAlgorithm hash, IHashContext hashService){
		var preBaseSecret = new PreBaseSecret(deriver.ComputePrf(new KeyDerivationRequest(baseSecret, Tls13Constants.DerivedSecret, hashService.EmptyDigest, hash)), HashingAlgorithmExtensions.GetHashInfo(hash));
		return preBaseSecret;
	}

	/// <summary>
	/// Extract step used when no key exchange takes place: the IKM is hashService.State zero bytes
	/// under the pre-base secret.
	/// </summary>
	private Secret ExtractWithZeroKey(IHashContext hashService, PreBaseSecret preBaseSecret, Rebex.Security.Cryptography.HashingAlgorithm hash){
		var masterSecret = deriver.ComputeMasterSecret(new KeyDerivationInput(preBaseSecret, new Ikm(new byte[hashService.State]), hashService.State, hash));
		return (Secret)masterSecret;
	}

	/// <summary>
	/// Runs key agreement for the named group with the holder's private key and its PublicKey, then
	/// derives with HMAC, using the pre-base secret bytes as the HMAC key and the context's hash;
	/// the IKeyDerivation is disposed once the result is read.
	/// </summary>
	private Secret DeriveSharedSecret(IHashContext hashService, AsymmetricKeyHolder keyHolder, NamedGroup group, PreBaseSecret preBaseSecret){
		using(IKeyDerivation keyDerivation = keyExchangeProvider.ComputeSecret(group, keyHolder.PrivateKey.Value)){
			var publicKey = keyHolder.PublicKey;
			var parameters = new Rebex.Security.Cryptography.KeyDerivationParameters{HashAlgorithm = hashService.Algorithm};
			parameters.HmacKey = preBaseSecret.SecretBytes.ToArray();
			parameters.KeyDerivationFunction = KeyDerivationFunctionName;
			var secret = keyDerivation.DeriveKey(publicKey, parameters);
			return secret;
		}
	}

	private const string KeyDerivationFunctionName = "HMAC";

	/// <summary>
	/// Supplies key and IV lengths and builds all four stream kinds in BuildSchedule.
	/// </summary>
	private readonly HashProvider transformProvider;
	/// <summary>
	/// Performs every extract and expand step.
	/// </summary>
	private readonly IPrfProvider deriver;
	private readonly IKeyExchange keyExchangeProvider;
	private readonly IHashProvider2 hashServiceProvider;
	private bool disposed;

	/// <summary>
	/// Immutable carrier of what BuildSchedule needs: the previous schedule for role and carried
	/// secrets, the new stage, suite, base secret and hash instance.
	/// </summary>
	private class DerivationRequest{
		public DerivationRequest(CipherSuiteDescriptor schedule, KeyKind stage, CipherSuite2 version, BaseSecret baseSecret, Rebex.Security.Cryptography.HashingAlgorithm hash){
			Schedule = schedule;
			Stage = stage;
			Version = version;
			BaseSecret = baseSecret;
			Hash = hash;
		}

		public CipherSuiteDescriptor Schedule{
			get{
				return schedule;
			}
			private set{
				schedule = value;
			}
		}

		public KeyKind Stage{
			get{
				return stage;
			}
			private set{
				stage = value;
			}
		}

		public CipherSuite2 Version{
			get{
				return version;
			}
			private set{
				version = value;
			}
		}

		public BaseSecret BaseSecret{
			get{
				return baseSecret;
			}
			private set{
				baseSecret = value;
			}
		}

		public Rebex.Security.Cryptography.HashingAlgorithm Hash{
			get{
				return hash;
			}
			private set{
				hash = value;
			}
		}

		private CipherSuiteDescriptor schedule;
		private KeyKind stage;
		private CipherSuite2 version;
		private BaseSecret baseSecret;
		private Rebex.Security.Cryptography.HashingAlgorithm hash;
	}

	private partial class LabeledDerivationRequest : DerivationRequest{
		/// <summary>
		/// Adds the hash context whose Digest feeds the expansions, plus the client and server
		/// labels for DeriveTrafficSchedule.
		/// </summary>
		public LabeledDerivationRequest(CipherSuiteDescriptor schedule, KeyKind stage, IHashContext parameters, CipherSuite2 version, BaseSecret baseSecret, Rebex.Security.Cryptography.HashingAlgorithm hash, HkdfLabel clientLabel, HkdfLabel serverLabel)
			: base(schedule, stage, version, baseSecret, hash){
			Parameters = parameters;
			ClientLabel = clientLabel;
			ServerLabel = serverLabel;
		}

		public IHashContext Parameters{
			get{
				return parameters;
			}
			private set{
				parameters = value;
			}
		}

		public HkdfLabel ClientLabel{
			get{
				return clientLabel;
			}
			private set{
				clientLabel = value;
			}
		}

		public HkdfLabel ServerLabel{
			get{
				return serverLabel;
			}
			private set{
				serverLabel = value;
			}
		}

		private IHashContext parameters;
		private HkdfLabel clientLabel;
		private HkdfLabel serverLabel;
	}

	/// <summary>
	/// All four collaborators are required; the key-exchange argument is stored as
	/// keyExchangeProvider and the transform argument as transformProvider.
	/// </summary>
	public KeyScheduleDeriver(IPrfProvider deriver, IKeyExchange handshakeSecretDeriverProvider, IHashProvider2 hashServiceProvider, HashProvider aeadTransformProvider){
		if(deriver == null){
			throw new System.ArgumentNullException("deriver");
		}
		if(handshakeSecretDeriverProvider == null){
			throw new System.ArgumentNullException("handshakeSecretDeriverProvider");
		}
		if(hashServiceProvider == null){
			throw new System.ArgumentNullException("hashServiceProvider");
		}
		if(aeadTransformProvider == null){
			throw new System.ArgumentNullException("aeadTransformProvider");
		}
		this.deriver = deriver;
		this.keyExchangeProvider = handshakeSecretDeriverProvider;
		this.hashServiceProvider = hashServiceProvider;
		this.transformProvider = aeadTransformProvider;
	}
}
