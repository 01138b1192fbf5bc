using System;
using System.Security;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

[SecuritySafeCritical]
internal abstract partial class AsymmetricAlgorithmBase : IDisposable, IKeyExporter, IAsymmetricKey, IRawSigner
{
	private const uint StatusInvalidSignature = 0xC000A000;
	private const uint StatusInvalidParameter = 0xC000000D;

	private BCryptNative.KeyHandle phandle;
	private readonly int keySize;
	private readonly string algorithmName;
	private static readonly Func<AlgorithmCacheKey, bool> SupportedAlgorithms = AsyncHelper.Memoize<bool, AlgorithmCacheKey>(IsSupportedAlgorithmCore);
	private bool isDisposed;
	private bool hasPrivateKey;
	private bool isKeyImported;
	private byte[] keyData;
	private SshAlgorithm algorithmDescriptor;
	private readonly IKeyCodec keyEncoder;

	public abstract bool ValidateParameters(SignVerifyParameters parameters);

	/// <summary>
	/// Initializes the class.
	/// </summary>
	/// <param name="algorithmDescriptor">The asymmetric key algorithm descriptor.</param>
	protected AsymmetricAlgorithmBase(SshAlgorithm algorithmDescriptor)
	{
		if (algorithmDescriptor == null)
		{
			throw new ArgumentNullException("algorithmDescriptor");
		}

		this.algorithmDescriptor = algorithmDescriptor;
		this.algorithmName = algorithmDescriptor.ComplexName.Name;
		this.keySize = algorithmDescriptor.KeyDetails.KeySize.DefaultValue;
		this.keyEncoder = algorithmDescriptor.KeyDetails.Codec;
	}

	/// <summary>
	/// Gets the algorithm descriptor.
	/// </summary>
	/// <value>The algorithm descriptor.</value>
	public SshAlgorithm AlgorithmDescriptor
	{
		get
		{
			ThrowIfDisposed();
			return this.algorithmDescriptor;
		}

		private set
		{
			ThrowIfDisposed();
			this.algorithmDescriptor = value;
		}
	}

	/// <summary>
	/// Gets the key algorithm identifier.
	/// </summary>
	public virtual AsymmetricKeyAlgorithmId AlgorithmId
	{
		get
		{
			ThrowIfDisposed();
			return this.AlgorithmDescriptor.KeyAlgorithmId;
		}
	}

	/// <summary>
	/// Gets the algorithm name.
	/// </summary>
	public virtual string AlgorithmName
	{
		get
		{
			ThrowIfDisposed();
			return this.algorithmName;
		}
	}

	/// <summary>
	/// Gets the length of the key in bits.
	/// </summary>
	public virtual int KeySize
	{
		get
		{
			ThrowIfDisposed();
			return this.keySize;
		}
	}

	/// <summary>
	/// Gets the encoder converting keys from and to their structured form.
	/// </summary>
	public virtual IKeyCodec KeyEncoder
	{
		get
		{
			ThrowIfDisposed();
			return this.keyEncoder;
		}
	}

	/// <summary>
	/// Gets a value indicating whether a key has been imported.
	/// </summary>
	protected virtual bool IsKeyImported
	{
		get
		{
			ThrowIfDisposed();
			return this.isKeyImported;
		}

		private set
		{
			ThrowIfDisposed();
			this.isKeyImported = value;
		}
	}

	/// <summary>
	/// Gets a value indicating whether private key is present.
	/// </summary>
	protected virtual bool HasPrivateKey
	{
		get
		{
			ThrowIfDisposed();
			return this.hasPrivateKey;
		}

		private set
		{
			ThrowIfDisposed();
			this.hasPrivateKey = value;
		}
	}

	protected virtual byte[] KeyData
	{
		get
		{
			ThrowIfDisposed();
			return keyData;
		}
		set
		{
			ThrowIfDisposed();
			keyData = value;
		}
	}

	/// <summary>
	/// Imports the public part of the key.
	/// </summary>
	/// <param name="keyBlob">The public key BLOB.</param>
	/// <exception cref="InvalidOperationException">Key already present.</exception>
	public virtual void ImportPublicKey(byte[] keyBlob)
	{
		ThrowIfDisposed();
		if (HasKey())
		{
			ThrowKeyAlreadyPresent();
		}

		SetKeyData(keyBlob);
	}

	/// <summary>
	/// Imports the full key, i.e. both public and private parts.
	/// </summary>
	/// <param name="keyBlob">The key BLOB.</param>
	/// <exception cref="InvalidOperationException">Key already present.</exception>
	public virtual void ImportPrivateKey(byte[] keyBlob)
	{
		ThrowIfDisposed();
		if (HasKey())
		{
			ThrowKeyAlreadyPresent();
		}

		ImportPrivateKeyData(keyBlob);
		KeyData = (byte[]) keyBlob.Clone();
		MarkIsKeyPresent();
	}

	/// <summary>
	/// Imports the full key, i.e. both public and private parts, from PrivateKeyInfo structure.
	/// </summary>
	/// <param name="privateKeyInfo">The private key info.</param>
	/// <exception cref="InvalidOperationException">Key already present.</exception>
	public virtual void ImportPrivateKeyInfo(PrivateKeyInfo privateKeyInfo)
	{
		ThrowIfDisposed();
		byte[] fullKeyBits = this.KeyEncoder.DecodePrivateKey(privateKeyInfo);
		ImportPrivateKey(fullKeyBits);
	}

	public virtual bool VerifyHash(EncryptionParameters parameters)
	{
		return false;
	}

	/// <summary>
	/// Releases all resources.
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		this.isDisposed = true;
	}

	/// <summary>
	/// Imports the public part of the key from PublicKeyInfo structure.
	/// </summary>
	/// <param name="publicKeyInfo">The public key info.</param>
	public virtual void ImportPublicKey(PublicKeyInfo publicKeyInfo)
	{
		ThrowIfDisposed();
		if (HasKey())
		{
			ThrowKeyAlreadyPresent();
		}

		byte[] publicKeyBits = this.KeyEncoder.DecodePublicKey(publicKeyInfo);
		SetKeyData(publicKeyBits);
	}

	public virtual byte[] Serialize()
	{
		ThrowIfDisposed();
		return ExportKeyInternal();
	}

	/// <summary>
	/// Exports the public part of the key into PublicKeyInfo structure.
	/// </summary>
	/// <returns>The public key info.</returns>
	public virtual PublicKeyInfo GetPublicKey()
	{
		ThrowIfDisposed();
		byte[] publicKeyBits = ExportKeyInternal();
		return this.KeyEncoder.EncodePublicKey(publicKeyBits);
	}

	/// <summary>
	/// Exports the current full key, i.e. both public and private parts, into PrivateKeyInfo structure.
	/// </summary>
	/// <param name="isTransient">Not used by this implementation.</param>
	/// <returns>The private key info.</returns>
	public virtual PrivateKeyInfo GetPrivateKey(bool isTransient)
	{
		ThrowIfDisposed();
		byte[] fullKeyBits = ExportPrivateKeyData();
		return this.KeyEncoder.EncodePrivateKey(fullKeyBits);
	}

	public virtual CspParameters ToCspParameters()
	{
		ThrowIfDisposed();
		return null;
	}

	/// <summary>
	/// Imports the public key and marks the key as present without private part.
	/// </summary>
	/// <param name="blob">The public key blob.</param>
	protected void SetKeyData(byte[] blob)
	{
		ImportPublicKeyData(blob);
		KeyData = null;
		IsKeyImported = true;
		HasPrivateKey = false;
	}

	/// <summary>
	/// Signs the hash using the current key.
	/// </summary>
	/// <param name="hash">The hash.</param>
	/// <param name="signVerifyParameters">Parameters for sign/verify operation.</param>
	/// <returns>The signature.</returns>
	/// <exception cref="ArgumentNullException">
	/// 	<para>The <paramref name="hash"/> is <c>null</c>.</para>
	/// 	<para>- or -</para>
	/// 	<para>The <paramref name="signVerifyParameters"/> is <c>null</c>.</para>
	/// </exception>
	/// <exception cref="InvalidOperationException">The private key is not available.</exception>
	protected virtual byte[] SignHash(byte[] hash, SignVerifyParameters signVerifyParameters)
	{
		if (hash == null)
		{
			throw new ArgumentNullException("hash");
		}

		if (signVerifyParameters == null)
		{
			throw new ArgumentNullException("signVerifyParameters");
		}

		RequirePrivateKey();
		using (NativePaddingInfo paddingInfoSpace = CreatePaddingInfo(signVerifyParameters))
		{
			int resultSize;
			uint statusCode = BCryptNative.SignHash(
				phandle,
				paddingInfoSpace.Handle,
				hash,
				hash.Length,
				null,
				0,
				out resultSize,
				paddingInfoSpace.Flags);
			BCryptNative.ValidateStatus(statusCode);
			byte[] outputBuffer = new byte[resultSize];
			statusCode = BCryptNative.SignHash(
				phandle,
				paddingInfoSpace.Handle,
				hash,
				hash.Length,
				outputBuffer,
				outputBuffer.Length,
				out resultSize,
				paddingInfoSpace.Flags);
			BCryptNative.ValidateStatus(statusCode);
			return outputBuffer;
		}
	}

	/// <summary>
	/// Verifies the signature using the current key.
	/// </summary>
	/// <param name="hash">The hash.</param>
	/// <param name="signature">The signature.</param>
	/// <param name="signVerifyParameters">Parameters for sign/verify operation.</param>
	/// <returns><c>true</c> if the signature is valid, otherwise <c>false</c>.</returns>
	protected virtual bool VerifySignature(byte[] hash, byte[] signature, SignVerifyParameters signVerifyParameters)
	{
		if (hash == null)
		{
			throw new ArgumentNullException("hash");
		}

		if (signature == null)
		{
			throw new ArgumentNullException("signature");
		}

		if (signVerifyParameters == null)
		{
			throw new ArgumentNullException("signVerifyParameters");
		}

		EnsureKeyHandle();
		using (NativePaddingInfo paddingInfoSpace = CreatePaddingInfo(signVerifyParameters))
		{
			uint status = BCryptNative.VerifySignature(
				phandle,
				paddingInfoSpace.Handle,
				hash,
				hash.Length,
				signature,
				signature.Length,
				paddingInfoSpace.Flags);
			if (status == StatusInvalidSignature)
			{
				return false;
			}

			if (status == StatusInvalidParameter)
			{
				return false;
			}

			BCryptNative.ValidateStatus(status);
			return true;
		}
	}

	/// <summary>
	/// Exports the current full key, i.e. both public and private parts.
	/// </summary>
	/// <returns>The value of the exported key.</returns>
	protected virtual byte[] ExportPrivateKeyData()
	{
		byte[] result = ExportFullKeyInternal();
		return result;
	}

	/// <summary>
	/// Releases all resources.
	/// </summary>
	/// <param name="disposing">Whether to dispose managed resources or not.</param>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposing)
		{
			return;
		}

		if (this.phandle != null)
		{
			this.phandle.Dispose();
		}
	}

	/// <summary>
	/// Generates the new key, overwrites the old one if present.
	/// </summary>
	protected virtual void CreateKey()
	{
		using (AlgorithmProvider algorithm = new AlgorithmProvider(GetBCryptAlgorithm()))
		{
			uint statusCode = BCryptNative.GenerateKeyPair((BCryptNative.AlgorithmHandle) algorithm, out this.phandle, KeySize, 0);
			BCryptNative.ValidateStatus(statusCode);
			statusCode = BCryptNative.FinalizeKeyPair(this.phandle, 0);
			BCryptNative.ValidateStatus(statusCode);
		}
	}

	/// <summary>
	/// Creates a deriver performing a key agreement between the private key of this instance and the public key of the other party.
	/// </summary>
	/// <param name="otherPublicKeyInfo">Public key information of the other party.</param>
	/// <returns>An instance of KeyMaterialDeriver.</returns>
	protected virtual KeyMaterialDeriver CreateKeyMaterialDeriver(PublicKeyInfo otherPublicKeyInfo)
	{
		if (otherPublicKeyInfo == null)
		{
			throw new ArgumentNullException("otherPublicKeyInfo");
		}

		RequirePrivateKey();
		// create new instance of this class instead of current to avoid modifications of the current instance
		AsymmetricAlgorithmBase otherAlg = AlgorithmDescriptor.CreateAlgorithm();
		BCryptNative.KeyHandle otherKey;
		try
		{
			otherAlg.ImportPublicKey(otherPublicKeyInfo);
			otherKey = otherAlg.phandle;
			otherAlg.phandle = null; // avoid disposal in the following block realized by calling the Dispose method
		}
		finally
		{
			if (otherAlg != null)
			{
				otherAlg.Dispose();
			}
		}
		var deriver = new BCryptKeyDeriver(phandle, otherKey);
		return deriver;
	}

	/// <summary>
	/// Imports the full key into the current instance.
	/// </summary>
	/// <param name="blob">The key blob.</param>
	protected virtual void ImportPrivateKeyData(byte[] blob)
	{
		BCryptNative.KeyHandle importKey = new BCryptNative.KeyHandle();
		using (AlgorithmProvider provider = new AlgorithmProvider(GetBCryptAlgorithm()))
		{
			uint importStatus = BCryptNative.ImportKeyPair((BCryptNative.AlgorithmHandle) provider, importKey, GetPrivateBlobType(), out phandle, blob, blob.Length, 0);
			BCryptNative.ValidateStatus(importStatus);
		}
	}

	private byte[] Transform(byte[] input, EncryptionParameters parameters, BCryptNative.NativeEncryptDelegate transform)
	{
		if (parameters.HashAlgorithm == HashingAlgorithmId.SHA224)
		{
			throw new CryptographicException("RSA/OAEP with SHA-224 is not supported for this key.");
		}

		bool isOaep = parameters.Padding == ListMode.Exclude;
		HashNativeInfo hashInfo;
		if (isOaep)
		{
			if (parameters.MaskHashAlgorithm != parameters.HashAlgorithm)
			{
				throw new CryptographicException("RSA/OAEP with mismatched hash algorithms is not supported for this key.");
			}

			hashInfo = new HashNativeInfo(parameters.HashAlgorithm, parameters.Label);
		}
		else
		{
			hashInfo = null;
		}

		using (hashInfo)
		{
			BCryptNative.CipherStateHandle paddingInfo = hashInfo != null ? (BCryptNative.CipherStateHandle) hashInfo : new BCryptNative.CipherStateHandle(IntPtr.Zero);
			uint flags = isOaep ? 4u : 2u;
			int resultSize;
			uint status = transform(phandle, input, input.Length, paddingInfo, null, 0, null, 0, out resultSize, flags);
			BCryptNative.ValidateStatus(status);
			byte[] output = new byte[resultSize];
			status = transform(phandle, input, input.Length, paddingInfo, null, 0, output, resultSize, out resultSize, flags);
			BCryptNative.ValidateStatus(status);
			if (resultSize < output.Length)
			{
				Array.Resize(ref output, resultSize);
			}

			return output;
		}
	}

	/// <summary>
	/// Imports the public key into the current instance.
	/// </summary>
	/// <param name="blob">The public key blob.</param>
	protected virtual void ImportPublicKeyData(byte[] blob)
	{
		BCryptNative.KeyHandle importKey = new BCryptNative.KeyHandle();
		using (AlgorithmProvider provider = new AlgorithmProvider(GetBCryptAlgorithm()))
		{
			uint importStatus = BCryptNative.ImportKeyPair((BCryptNative.AlgorithmHandle) provider, importKey, GetPublicBlobType(), out phandle, blob, blob.Length, 0);
			BCryptNative.ValidateStatus(importStatus);
		}
	}

	/// <summary>
	/// Makes sure the private key is available, generating a new key if none is present.
	/// </summary>
	protected virtual void RequirePrivateKey()
	{
		if (HasKey() && HasPrivateKey)
		{
			return;
		}

		EnsureKeyHandle();
		if (!HasPrivateKey)
		{
			throw new InvalidOperationException("Private key not available.");
		}
	}

	/// <summary>
	/// Makes sure a key is present, generating a new one if necessary.
	/// </summary>
	protected virtual void EnsureKeyHandle()
	{
		ThrowIfDisposed();

		if (HasKey())
		{
			return;
		}

		CreateKey();
		MarkIsKeyPresent();
	}

	/// <summary>
	/// Checks if key is present so we can work with it.
	/// </summary>
	protected virtual bool HasKey()
	{
		ThrowIfDisposed();
		if (IsKeyImported)
		{
			return true;
		}

		return HasPrivateKey;
	}

	/// <summary>
	/// Checks if object is not disposed.
	/// </summary>
	protected virtual void ThrowIfDisposed()
	{
		if (this.isDisposed)
		{
			throw new ObjectDisposedException(GetType().FullName);
		}
	}

	internal static bool IsSupportedAlgorithm(string name)
	{
		AlgorithmCacheKey key = new AlgorithmCacheKey(name, CryptoHelper.UseFipsAlgorithmsOnly);
		return SupportedAlgorithms(key);
	}

	private string GetPublicExportBlobType()
	{
		return AlgorithmDescriptor.KeyDetails.PublicExportBlobType;
	}

	private string GetPrivateBlobType()
	{
		return AlgorithmDescriptor.KeyDetails.PrivateBlobType;
	}

	/// <summary>
	/// Sets the properties indicating that the key and its private part are present.
	/// </summary>
	private void MarkIsKeyPresent()
	{
		IsKeyImported = true;
		HasPrivateKey = true;
	}

	private string GetPrivateExportBlobType()
	{
		return AlgorithmDescriptor.KeyDetails.PrivateExportBlobType;
	}

	private string GetPublicBlobType()
	{
		return AlgorithmDescriptor.KeyDetails.PublicBlobType;
	}

	private NativePaddingInfo CreatePaddingInfo(SignVerifyParameters parameters)
	{
		if (parameters.Padding == ResultCode.None)
		{
			return new NativePaddingInfo(null, IntPtr.Zero, 0u);
		}

		if (parameters.HashAlgorithm == Rebex.Security.Certificates.SignatureHashAlgorithm.SHA224)
		{
			throw new CryptographicException("RSA/PSS with SHA-224 is not supported for this key.");
		}

		if (parameters.Padding == ResultCode.Pkcs1)
		{
			SignatureHashNativeInfo pkcs1 = new SignatureHashNativeInfo(parameters.HashAlgorithm);
			return new NativePaddingInfo(pkcs1, pkcs1.GetPointer(), 2u);
		}

		if (parameters.HashAlgorithm != parameters.MaskHashAlgorithm)
		{
			throw new CryptographicException("RSA/PSS with mismatched hash algorithms is not supported for this key.");
		}

		SignatureNativeInfo pss = new SignatureNativeInfo(parameters.HashAlgorithm, parameters.SaltLength);
		return new NativePaddingInfo(pss, pss.GetPointer(), 8u);
	}

	private CngAlgorithm GetBCryptAlgorithm()
	{
		return AlgorithmDescriptor.BCryptName;
	}

	private static void ThrowKeyAlreadyPresent()
	{
		throw new InvalidOperationException("Key already present.");
	}

	private static bool IsSupportedAlgorithmCore(AlgorithmCacheKey key)
	{
		if (!CryptoHelper.IsCngAvailable)
		{
			return false;
		}

		SshAlgorithm algorithm = SshAlgorithm.Lookup(key.KeyName);
		if (algorithm != null)
		{
			return !algorithm.IsFipsExcluded;
		}

		return false;
	}

	private class AlgorithmCacheKey : IEquatable<AlgorithmCacheKey>
	{
		public AlgorithmCacheKey(string keyName, bool useFipsAlgorithmsOnly)
		{
			KeyName = keyName;
			UseFipsAlgorithmsOnly = useFipsAlgorithmsOnly;
		}

		public string KeyName { get; set; }

		public bool UseFipsAlgorithmsOnly { get; set; }

		public bool Equals(AlgorithmCacheKey other)
		{
			if (object.ReferenceEquals(null, other))
			{
				return false;
			}

			if (object.ReferenceEquals(this, other))
			{
				return true;
			}

			return string.Equals(KeyName, other.KeyName) && UseFipsAlgorithmsOnly == other.UseFipsAlgorithmsOnly;
		}

		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(null, obj))
			{
				return false;
			}

			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((AlgorithmCacheKey) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return ((KeyName != null ? KeyName.GetHashCode() : 0) * 397) ^ UseFipsAlgorithmsOnly.GetHashCode();
			}
		}

		public static bool operator ==(AlgorithmCacheKey left, AlgorithmCacheKey right)
		{
			return object.Equals(left, right);
		}

		public static bool operator !=(AlgorithmCacheKey left, AlgorithmCacheKey right)
		{
			return !object.Equals(left, right);
		}
	}

	private class NativePaddingInfo : IDisposable
	{
		public NativePaddingInfo(IDisposable owner, IntPtr handle, uint flags)
		{
			Owner = owner;
			Handle = handle;
			Flags = flags;
		}

		public uint Flags { get; private set; }

		public IntPtr Handle { get; private set; }

		private IDisposable Owner { get; set; }

		public void Dispose()
		{
			if (Owner == null)
			{
				return;
			}

			Owner.Dispose();
			Owner = null;
			Handle = IntPtr.Zero;
		}
	}
}
