/*
 * Computes a nested keyed digest with SHA-1 or MD5: an inner hash over the key, an inner pad and
 * the data, then an outer hash over the key, an outer pad and the inner digest. Process lazily
 * starts the inner hash and feeds data into it. GetHash hands that inner hash to FinishHash, which
 * builds the outer hash around it. The mode decides whether the key and inner pad are hashed
 * before the data or after it. Reset drops the inner hash so the next Process starts a new
 * message.
 */
using System;
using System.Diagnostics;
using Rebex.Security.Cryptography;

internal class HmacTransform : IHashTransform
{
	#region Private fields

	/// <summary>
	/// Inner hash; it is created on the first Process call after construction or Reset, and GetHash
	/// uses it.
	/// </summary>
	private IHashTransform m_transform;

	private readonly HashingAlgorithmId m_id;
	private readonly byte[] m_ipad; // inner padding key
	private readonly byte[] m_opad; // outer padding key

	private readonly ProxyKind m_hmacMode;
	/// <summary>
	/// Either a private copy of the caller's key or 64 random bytes.
	/// </summary>
	private readonly byte[] m_hmacKey;
	private int m_hashSize;

	#endregion

	public int HashSize
	{
		get { return m_hashSize; }
		private set { m_hashSize = value; }
	}

	public HmacTransform(HashingAlgorithmId hashId, ProxyKind hmacMode)
		: this(hashId, null, hmacMode)
	{
	}

	public HmacTransform(HashingAlgorithmId hashId, byte[] key, ProxyKind hmacMode)
	{
		int length;
		// Picks the pad length and digest size in bits; for example, SHA1 gives 40-byte pads and a
		// 160-bit hash.
		switch (hashId)
		{
			case HashingAlgorithmId.SHA1:
				length = 40;
				m_hashSize = 160;
				break;

			case HashingAlgorithmId.MD5:
				length = 48;
				m_hashSize = 128;
				break;

			default:
				throw new ArgumentException("Unsupported algorithm.");
		}


		m_id = hashId;
		m_hmacMode = hmacMode;

		m_ipad = new byte[length];
		m_opad = new byte[length];
		// The pads are hashed after the key as separate bytes, not XORed into it.
		for (int i = 0; i < length; ++i)
		{
			m_ipad[i] = 0x36;
			m_opad[i] = 0x5C;
		}

		if (key == null)
		{
			var rng = CryptoHelper.CreateRandomNumberGenerator();
			m_hmacKey = new byte[64];
			rng.GetBytes(m_hmacKey);
		}
		else
		{
			// Cloned so that later changes to the caller's array cannot alter the MAC.
			m_hmacKey = (byte[])key.Clone();
		}
	}


	#region IHashTransformBase Members

	public void Reset()
	{
		m_transform = null;
	}

	public void Process(byte[] array, int ibStart, int cbSize)
	{
		if (m_transform == null)
		{
			// preprocess the key
			m_transform =
					new HashingAlgorithm(m_id).CreateTransform();
			// In Old mode the inner hash starts with key then inner pad, so its input is key,
			// ipad, data.
			if (m_hmacMode == ProxyKind.Old)
			{
				m_transform.Process(m_hmacKey, 0, m_hmacKey.Length);
				m_transform.Process(m_ipad, 0, m_ipad.Length);
			}
		}

		m_transform.Process(array, ibStart, cbSize);
	}

	public byte[] GetHash()
	{
		if (m_transform == null)
			Process(new byte[0], 0, 0);
		return FinishHash(m_transform);
	}

	/// <summary>
	/// Gets the hash.
	/// </summary>
	/// <param name="transform">Transform.</param>
	public byte[] FinishHash(IHashTransform transform)
	{
		// In other modes the key and inner pad are appended after the data, so the inner input is
		// data, key, ipad.
		if (m_hmacMode != ProxyKind.Old)
		{
			transform.Process(m_hmacKey, 0, m_hmacKey.Length);
			transform.Process(m_ipad, 0, m_ipad.Length);
		}

		// Outer hash over key, outer pad and inner digest; for MD5 with the random key that is 64
		// + 48 + 16 bytes.
		IHashTransform tmp = new HashingAlgorithm(m_id).CreateTransform();
		tmp.Process(m_hmacKey, 0, m_hmacKey.Length);
		tmp.Process(m_opad, 0, m_opad.Length);

		byte[] digest = transform.GetHash();
		tmp.Process(digest, 0, digest.Length);

		digest = tmp.GetHash();
		// Only the temporary outer transform is disposed here; the inner one lives until Dispose.
		tmp.Dispose();
		return digest;
	}

	#endregion

	#region IDisposable Members

	public void Dispose()
	{
		if (m_transform != null)
			m_transform.Dispose();
	}

	#endregion
}
