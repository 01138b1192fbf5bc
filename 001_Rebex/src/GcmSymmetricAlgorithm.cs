/*
 * AES-GCM variant of the CNG symmetric base: it adds a nonce, a tag size limited to 1 to 16 with a
 * default of 16, and additional data, and it requires a 12-byte IV. Transforms are GcmTransform
 * objects that wrap GcmCipherParameters around a fresh CngCipherState. The inherited
 * CreateTransform path uses this object's nonce, tag size and additional data, while the
 * IGcmTransformProvider overloads validate the key and use only the tag size from GcmParameters.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Cng;

internal class GcmSymmetricAlgorithm : CngSymmetricAlgorithm, IGcmTransformProvider
{
	public const string NonceSizeMessage = "AesGcmBcryptAlgorithm  - Nonce (IV) should have size 12 bytes.";

	private int tagSize;

	private byte[] nonce;

	private byte[] additionalData;

	public virtual byte[] Nonce
	{
		get
		{
			return nonce;
		}
		set
		{
			nonce = value;
		}
	}

	public virtual int TagSize
	{
		get
		{
			return tagSize;
		}
		set
		{
			// Accepts 1 to 16 inclusive, so 0 or 17 throws.
			if (value <= 0 || 16 < value)
			{
				throw new ArgumentOutOfRangeException("value");
			}
			tagSize = value;
		}
	}

	public virtual byte[] AdditionalData
	{
		get
		{
			return additionalData;
		}
		set
		{
			additionalData = value;
		}
	}

	public GcmSymmetricAlgorithm()
		: base(CipherAlgorithmInfo.LookupAlgorithm(CngAlgorithm.Aes, "ChainingModeGCM"))
	{
		SetDefaults();
	}

	public GcmSymmetricAlgorithm(CipherAlgorithmInfo algorithmDescriptor)
		: base(algorithmDescriptor)
	{
		SetDefaults();
	}

	public virtual IGcmEncryptor CreateEncryptor(byte[] rgbKey, GcmParameters parameters)
	{
		return CreateGcmTransform(AuthState.Authenticating, rgbKey, parameters);
	}

	public virtual IGcmDecryptor CreateDecryptor(byte[] rgbKey, GcmParameters parameters)
	{
		return CreateGcmTransform(AuthState.Authenticated, rgbKey, parameters);
	}

	public override void GenerateIV()
	{
		IV = AlgorithmDescriptor.GenerateIV(12);
	}

	protected override bool IsValidIVLength(byte[] value)
	{
		if (value != null)
		{
			return value.Length == 12;
		}
		return true;
	}

	internal override ICryptoTransform CreateTransform(AuthState state, byte[] key, byte[] iv)
	{
		byte[] currentNonce = Nonce;
		if (currentNonce == null)
		{
			// This runs only when Nonce is null, so GetNonce returns null for a decryptor and 16
			// random bytes for an encryptor.
			currentNonce = GetNonce(state);
		}
		return NewGcmTransform(state, key, iv, TagSize, currentNonce, AdditionalData);
	}

	private byte[] GetNonce(AuthState state)
	{
		if (Nonce != null || state == AuthState.Authenticated)
		{
			return Nonce;
		}
		return AlgorithmDescriptor.GenerateRandomBytes(16);
	}

	private void SetDefaults()
	{
		Nonce = null;
		TagSize = 16;
	}

	private GcmTransform CreateGcmTransform(AuthState state, byte[] key, GcmParameters parameters)
	{
		if (key == null)
		{
			throw new ArgumentNullException("rgbKey");
		}
		if (parameters == null)
		{
			throw new ArgumentNullException("parameters");
		}
		// The key's byte length is converted to bits for validation; a 16-byte key is checked as
		// 128 bits.
		AlgorithmDescriptor.ValidateKeySize(BCryptHelper.ToBits(key.Length));
		// The IV, nonce and additional data are passed as null, so only the tag size is taken from
		// the parameters.
		return NewGcmTransform(state, key, null, parameters.TagSize, null, null);
	}

	private GcmTransform NewGcmTransform(AuthState state, byte[] key, byte[] iv, int tagLength, byte[] nonceData, byte[] authData)
	{
		// The block size is fixed at 16 here instead of being read from the descriptor.
		return new GcmTransform(new GcmCipherParameters(new CngCipherState(AlgorithmDescriptor.CreateHandle(), state, key, key.Length, iv, 16), nonceData, tagLength, authData));
	}
}
