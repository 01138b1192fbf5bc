/*
 * Base for symmetric ciphers described by a CipherAlgorithmInfo. It keeps the key, the key size in
 * bits and the IV, and generates the key and IV on first read when they are unset. Transforms are
 * CngCryptoTransform objects built on a native handle that the descriptor creates, with decryptors
 * marked AuthState.Authenticated and encryptors AuthState.Authenticating. The key size starts at
 * the descriptor's minimum.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography.Cng;

internal abstract class CngSymmetricAlgorithm : ISymmetricAlgorithm
{
	private readonly CipherAlgorithmInfo descriptor;

	private byte[] iv;

	private byte[] key;

	private int keySize;

	public virtual KeySizes[] LegalBlockSizes => descriptor.LegalKeySizes;

	public virtual CipherAlgorithmInfo AlgorithmDescriptor => descriptor;

	public virtual byte[] Key
	{
		get
		{
			EnsureKey();
			return key;
		}
		set
		{
			if (value != null)
			{
				// Setting a key also sets KeySize in bits, which runs the descriptor's validation
				// before the key is stored; a 32-byte key becomes 256 bits. A null key leaves
				// KeySize unchanged and is regenerated on the next read.
				KeySize = BCryptHelper.ToBits(value.Length);
			}
			key = value;
		}
	}

	public virtual int KeySize
	{
		get
		{
			return keySize;
		}
		set
		{
			descriptor.ValidateKeySize(value);
			keySize = value;
		}
	}

	public virtual byte[] IV
	{
		get
		{
			EnsureIV();
			return iv;
		}
		set
		{
			// A null IV passes this check and is regenerated on the next read; a non-null IV must
			// be exactly the descriptor's block size.
			if (!IsValidIVLength(value))
			{
				throw new ArgumentOutOfRangeException("value");
			}
			iv = value;
		}
	}

	public virtual KeySizes[] LegalKeySizes => descriptor.KeySizeTable;

	internal CngSymmetricAlgorithm(CngAlgorithm algorithm, CipherMode mode)
	{
		if (algorithm == null)
		{
			throw new ArgumentNullException("algName");
		}
		descriptor = CipherAlgorithmInfo.CreateInternal(algorithm, mode);
		// CreateInternal returns null for an algorithm and mode pair it does not support, and that
		// is reported as an ArgumentException.
		if (descriptor == null)
		{
			throw new ArgumentException("algName");
		}
		InitializeKeySize();
	}

	internal CngSymmetricAlgorithm(CipherAlgorithmInfo algorithmDescriptor)
	{
		if (algorithmDescriptor == null)
		{
			throw new ArgumentNullException("bCryptSymmetricAlgorithmDescriptor");
		}
		descriptor = algorithmDescriptor;
		InitializeKeySize();
	}

	public virtual ICryptoTransform CreateDecryptor()
	{
		// Reading Key and IV here generates them when unset, so a transform can be created without
		// any prior setup.
		return CreateDecryptor(Key, IV);
	}

	public virtual ICryptoTransform CreateDecryptor(byte[] key, byte[] iV)
	{
		return CreateTransform(AuthState.Authenticated, key, iV);
	}

	public virtual ICryptoTransform CreateEncryptor()
	{
		return CreateEncryptor(Key, IV);
	}

	public virtual ICryptoTransform CreateEncryptor(byte[] key, byte[] iV)
	{
		return CreateTransform(AuthState.Authenticating, key, iV);
	}

	public virtual void GenerateIV()
	{
		IV = descriptor.GenerateKey();
	}

	public virtual void GenerateKey()
	{
		// The bit size becomes a byte count, so a KeySize of 128 asks for 16 bytes.
		Key = descriptor.GenerateKeyOfSize(BCryptHelper.ToByteCount(KeySize));
	}

	protected virtual bool IsValidIVLength(byte[] value)
	{
		if (value != null)
		{
			return value.Length == descriptor.BlockSize;
		}
		return true;
	}

	internal virtual ICryptoTransform CreateTransform(AuthState state, byte[] key, byte[] iv)
	{
		// The key length is passed in bytes, and the block size comes from the descriptor.
		return new CngCryptoTransform(new CngCipherState(descriptor.CreateHandle(), state, key, key.Length, iv, descriptor.BlockSize));
	}

	private void InitializeKeySize()
	{
		keySize = descriptor.GetMinKeySize();
	}

	private void EnsureKey()
	{
		if (key == null)
		{
			GenerateKey();
		}
	}

	private void EnsureIV()
	{
		if (iv == null)
		{
			GenerateIV();
		}
	}
}
