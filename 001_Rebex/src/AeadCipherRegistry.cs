/*
 * Maps each supported TLS 1.3 AEAD cipher suite, here the two AES-GCM suites, to its fixed
 * parameters and to factory delegates that build AES-GCM encryption or decryption transforms. The
 * public creation methods check the key, then pass its raw bytes to a protected creator. That
 * creator either takes the caller's settings or builds them from the tag and nonce length tables.
 * It then looks up the suite's factory and throws a Tls13Exception when none is registered.
 * Dispose empties the factory tables, and any later call that checks the disposed flag throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Security.Cryptography;

/// <summary>
/// Provides functionality for creating AEAD cryptors.
/// </summary>
/// <exclude />
internal class AeadCipherRegistry : HashProvider, IRsaSessionSource, IEcdsaSessionSource, ICbcSessionSource, IGcmSessionSource, ISessionSource, IDisposable {
	
	#region Constructors
	
	
	/// <summary>
	/// Initializes a new instance of the <see cref="AeadCipherRegistry"/> class.
	/// </summary>
	public AeadCipherRegistry() {
		// Both GCM suites share the value 12 here, and likewise share nonce length 12 and tag
		// length 16 below; only the key size differs, 128 versus 256.
		var aeadInfo = new PositiveSize(12);
		this.aeadInfos = new Dictionary<CipherSuite2, PositiveSize>
		{
			{ CipherSuite2.Aes128GcmSha256, aeadInfo }, { CipherSuite2.Aes256GcmSha384, aeadInfo },
		};
		var nonceLength = new NonceLength(12);
		this.nonceLengths = new Dictionary<CipherSuite2, NonceLength>
		{
			{ CipherSuite2.Aes128GcmSha256, nonceLength }, { CipherSuite2.Aes256GcmSha384, nonceLength },
		};
		var tagLength = new TagLength(16);
		this.tagLengths = new Dictionary<CipherSuite2, TagLength>
		{
			{ CipherSuite2.Aes128GcmSha256, tagLength }, { CipherSuite2.Aes256GcmSha384, tagLength },
		};
		this.keyLengths = new Dictionary<CipherSuite2, DhKeySize>
		{
			{ CipherSuite2.Aes128GcmSha256, new DhKeySize(128) }, { CipherSuite2.Aes256GcmSha384, new DhKeySize(256) },
		};
		// The encryptor and decryptor tables decide which suites are supported:
		// GetSupportedCipherSuites reads the encryptor keys, and the protected creators throw for
		// any suite missing here. A new suite needs entries in all six tables, otherwise its
		// getters quietly return default values.
		this.encryptorFactories = new Dictionary<CipherSuite2, Func<CipherSuite2, ByteSegment<byte>, AeadSettings, GcmTransformWrapper>>()
		{
			{ CipherSuite2.Aes128GcmSha256, CreateGcmEncryptor }, { CipherSuite2.Aes256GcmSha384, CreateGcmEncryptor },
		};
		this.decryptorFactories = new Dictionary<CipherSuite2, Func<CipherSuite2, ByteSegment<byte>, AeadSettings, GcmDecryptor>>()
		{
			{ CipherSuite2.Aes128GcmSha256, CreateGcmDecryptor }, { CipherSuite2.Aes256GcmSha384, CreateGcmDecryptor },
		};
		this.isDisposed = false;
	}
	#endregion
	
	#region Public Methods
	
	/// <summary>
	/// Gets the key length for the specified cipher suite.
	/// </summary>
	public virtual DhKeySize GetKeyLength(CipherSuite2 cipherSuite) {
		this.ThrowIfDisposed();
		DhKeySize result;
		// TryGetValue leaves result at the type's default when the suite is absent, so an unknown
		// suite yields a default key size instead of an exception; GetAeadInfo, GetTagLength and
		// GetNonceLength behave the same way.
		this.keyLengths.TryGetValue(cipherSuite, out result);
		return result;
	}

	/// <summary>
	/// Determines whether the registry can create an encryptor for the specified cipher suite.
	/// </summary>
	public virtual bool HasEncryptor(CipherSuite2 cipherSuite) {
		this.ThrowIfDisposed();
		return this.encryptorFactories.ContainsKey(cipherSuite);
	}

	/// <summary>
	/// Gets the AEAD information for the specified cipher suite.
	/// </summary>
	public virtual PositiveSize GetAeadInfo(CipherSuite2 cipherSuite) {
		this.ThrowIfDisposed();
		PositiveSize result;
		this.aeadInfos.TryGetValue(cipherSuite, out result);
		return result;
	}

	/// <summary>
	/// Gets the tag length for the specified cipher suite.
	/// </summary>
	public virtual TagLength GetTagLength(CipherSuite2 cipherSuite) {
		this.ThrowIfDisposed();
		TagLength result;
		this.tagLengths.TryGetValue(cipherSuite, out result);
		return result;
	}

	/// <summary>
	/// Gets the supported cipher suites.
	/// </summary>
	public virtual ByteSegment<CipherSuite2> GetSupportedCipherSuites() {
		this.ThrowIfDisposed();
		// The list is built from the encryptor factory keys, so it names exactly the suites
		// HasEncryptor accepts.
		return this.encryptorFactories.Keys.ToArray();
	}

	/// <summary>
	/// Gets the nonce length for the specified cipher suite.
	/// </summary>
	public virtual NonceLength GetNonceLength(CipherSuite2 cipherSuite) {
		this.ThrowIfDisposed();
		NonceLength result;
		this.nonceLengths.TryGetValue(cipherSuite, out result);
		return result;
	}

	/// <summary>
	/// Releases the resources held by this instance.
	/// </summary>
	public void Dispose() {
		// A second Dispose returns here and does nothing.
		if (this.isDisposed)
			return;

		// Only the factory tables are emptied; the length tables keep their entries, but the
		// public getters cannot reach them once the flag below is set, because each one calls
		// ThrowIfDisposed first.
		this.ClearCaches(true);
		this.isDisposed = true;
	}

	/// <summary>
	/// The public creation methods reject a disposed registry and make the key check its own state
	/// before its bytes are used; the overloads without settings derive tag and nonce lengths from
	/// the tables.
	/// </summary>
	public IClientMacStream CreateEncryptor(CipherSuite2 cipherSuite, EncryptionKey key, AeadSettings settings) {
		this.ThrowIfDisposed();
		key.ThrowIfNotInitialized();
		return this.CreateAeadEncryptor(cipherSuite, key.KeyBytes, settings);
	}

	public IClientMacStream CreateEncryptor(CipherSuite2 cipherSuite, EncryptionKey key) {
		this.ThrowIfDisposed();
		key.ThrowIfNotInitialized();
		return this.CreateEncryptorWithKey(cipherSuite, key.KeyBytes);
	}

	public IServerMacStream CreateDecryptor(CipherSuite2 cipherSuite, SigningKey key, AeadSettings settings) {
		this.ThrowIfDisposed();
		key.EnsureValid();
		return this.CreateAeadEncryptor(cipherSuite, key.KeyData, settings);
	}

	public IServerMacStream CreateDecryptor(CipherSuite2 cipherSuite, SigningKey key) {
		this.ThrowIfDisposed();
		key.EnsureValid();
		return this.CreateEncryptorWithKey(cipherSuite, key.KeyData);
	}

	public IClientStream CreateEncryptorSession(CipherSuite2 cipherSuite, EncryptionKey key, AeadSettings settings) {
		this.ThrowIfDisposed();
		key.ThrowIfNotInitialized();
		return this.CreateAeadDecryptor(cipherSuite, key.KeyBytes, settings);
	}

	public IClientStream CreateEncryptorSession(CipherSuite2 cipherSuite, EncryptionKey key) {
		// Here the disposal check happens inside the two-argument CreateAeadDecryptor, after the
		// key check.
		key.ThrowIfNotInitialized();
		return this.CreateAeadDecryptor(cipherSuite, key.KeyBytes);
	}

	public IServerStream CreateDecryptorSession(CipherSuite2 cipherSuite, SigningKey key, AeadSettings settings) {
		this.ThrowIfDisposed();
		key.EnsureValid();
		return this.CreateAeadDecryptor(cipherSuite, key.KeyData, settings);
	}

	public IServerStream CreateDecryptorSession(CipherSuite2 cipherSuite, SigningKey key) {
		this.ThrowIfDisposed();
		key.EnsureValid();
		return this.CreateAeadDecryptor(cipherSuite, key.KeyData);
	}
	#endregion
	
	#region Protected Methods
	
	/// <summary>
	/// Virtual so a derived registry can supply its own transform. Enum formatting puts the suite
	/// name into the message: for example, Aes128CcmSha256 gives "Unsupported AEAD in the
	/// CipherSuite: Aes128CcmSha256".
	/// </summary>
	protected virtual GcmTransformWrapper CreateAeadEncryptor(CipherSuite2 cipherSuite, ByteSegment<byte> key, AeadSettings settings) {
		Func<CipherSuite2, ByteSegment<byte>, AeadSettings, GcmTransformWrapper> factory;
		if (!this.encryptorFactories.TryGetValue(cipherSuite, out factory))
			throw new Tls13Exception(string.Format(unsupported_aead_cs_exception_message, cipherSuite));

		return factory(cipherSuite, key, settings);
	}

	/// <summary>
	/// Settings are built from the tables before the factory lookup. For an unsupported suite,
	/// default lengths are created first, and the Tls13Exception then comes from
	/// CreateAeadEncryptor.
	/// </summary>
	protected GcmTransformWrapper CreateEncryptorWithKey(CipherSuite2 cipherSuite, ByteSegment<byte> key) {
		AeadSettings settings = this.CreateSettings(cipherSuite);
		return this.CreateAeadEncryptor(cipherSuite, key, settings);
	}

	protected virtual GcmDecryptor CreateAeadDecryptor(CipherSuite2 cipherSuite, ByteSegment<byte> key, AeadSettings settings) {
		Func<CipherSuite2, ByteSegment<byte>, AeadSettings, GcmDecryptor> factory;
		if (!this.decryptorFactories.TryGetValue(cipherSuite, out factory))
			throw new Tls13Exception(string.Format(unsupported_aead_cs_exception_message, cipherSuite));

		return factory(cipherSuite, key, settings);
	}

	/// <summary>
	/// Unlike CreateEncryptorWithKey, this overload checks disposal itself before building
	/// settings.
	/// </summary>
	protected virtual GcmDecryptor CreateAeadDecryptor(CipherSuite2 cipherSuite, ByteSegment<byte> key) {
		this.ThrowIfDisposed();
		AeadSettings settings = this.CreateSettings(cipherSuite);
		return this.CreateAeadDecryptor(cipherSuite, key, settings);
	}

	/// <summary>
	/// Releases managed resources.
	/// </summary>
	/// <param name="disposing">
	/// <c>true</c> to release managed resources; otherwise, nothing is released.
	/// </param>
	protected void ClearCaches(bool disposing) {
		// With disposing false nothing happens. The dictionaries are cleared in place because the
		// fields are readonly and cannot be reassigned.
		if (disposing) {
			this.encryptorFactories.Clear();
			this.decryptorFactories.Clear();
		}
	}
	
	/// <summary>
	/// Throws <see cref="ObjectDisposedException"/> when this instance is disposed already.
	/// </summary>
	protected virtual void ThrowIfDisposed() {
		// Returns early while the instance is live; otherwise the helper gets the runtime type, so
		// a derived registry is reported under its own type.
		if (!this.isDisposed) return;
		TlsThrowHelper.ThrowDisposed(GetType());
	}
	#endregion
	
	#region Private Methods
	
	/// <summary>
	/// For either GCM suite this yields tag length 16 and nonce length 12; for an unknown suite
	/// both wrappers hold 0, their struct default.
	/// </summary>
	private AeadSettings CreateSettings(CipherSuite2 cipherSuite) {
		TagLength tagLength = this.GetTagLength(cipherSuite);
		NonceLength nonceLength = this.GetNonceLength(cipherSuite);
		return new AeadSettings(tagLength, nonceLength);
	}
	
	private static GcmDecryptor CreateGcmDecryptor(CipherSuite2 cipherSuite, ByteSegment<byte> key, AeadSettings settings) {
		// NonceLength and TagLength convert implicitly to int, so the AES-GCM transform receives
		// plain sizes, 12 and 16 for the registered suites.
		IGcmDecryptor gcmDecryptor = AesGcmAead.CreateAeadDecryptionTransform(key.ToArray(), settings.NonceLength, settings.TagLength);
		return new GcmDecryptor(gcmDecryptor);
	}
	
	/// <summary>
	/// Mirrors CreateGcmDecryptor, but builds an encryption transform and wraps it in
	/// GcmTransformWrapper.
	/// </summary>
	private static GcmTransformWrapper CreateGcmEncryptor(CipherSuite2 cipherSuite, ByteSegment<byte> key, AeadSettings settings) {
		IGcmEncryptor gcmEncryptor = AesGcmAead.CreateAeadEncryptionTransform(key.ToArray(), settings.NonceLength, settings.TagLength);
		return new GcmTransformWrapper(gcmEncryptor);
	}
	#endregion
	
	#region Private Fields
	/// <summary>
	/// Has one placeholder, filled with the cipher suite by both protected creators.
	/// </summary>
	private const string unsupported_aead_cs_exception_message = "Unsupported AEAD in the CipherSuite: {0}";

	private readonly Dictionary<CipherSuite2, TagLength> tagLengths;

	private readonly Dictionary<CipherSuite2, NonceLength> nonceLengths;

	private readonly Dictionary<CipherSuite2, Func<CipherSuite2, ByteSegment<byte>, AeadSettings, GcmDecryptor>> decryptorFactories;

	private readonly Dictionary<CipherSuite2, Func<CipherSuite2, ByteSegment<byte>, AeadSettings, GcmTransformWrapper>> encryptorFactories;

	private readonly Dictionary<CipherSuite2, PositiveSize> aeadInfos;

	private readonly Dictionary<CipherSuite2, DhKeySize> keyLengths;
	/// <summary>
	/// Set to true only by Dispose; nothing resets it.
	/// </summary>
	private bool isDisposed;
	#endregion
}
