/*
 * Bundles a CngCipherState with the GCM settings (tag size, nonce and additional authenticated
 * data) and converts implicitly back to that state. Both byte arrays pass through
 * ByteArrayHelper.Clone; a null nonce stays null, while null additional data becomes an empty
 * array.
 */
using System;
using Rebex.Security.Cryptography;

internal class GcmCipherParameters
{
	private CngCipherState cryptParams;

	private int tagSize;

	private byte[] nonce;

	private byte[] authData;

	public CngCipherState CryptParams
	{
		get
		{
			return cryptParams;
		}
		private set
		{
			cryptParams = value;
		}
	}

	public int TagSize
	{
		get
		{
			return tagSize;
		}
		private set
		{
			tagSize = value;
		}
	}

	public byte[] Nonce
	{
		get
		{
			return nonce;
		}
		private set
		{
			nonce = value;
		}
	}

	public byte[] AuthData
	{
		get
		{
			return authData;
		}
		private set
		{
			authData = value;
		}
	}

	public GcmCipherParameters(CngCipherState state, byte[] nonceData, int tagLength, byte[] additionalData)
	{
		if (state == null)
		{
			throw new ArgumentNullException("bCryptTransformParams");
		}
		CryptParams = state;
		TagSize = tagLength;
		Nonce = ((nonceData == null) ? null : ByteArrayHelper.Clone(nonceData));
		// With an empty array in place of null, consumers can read AuthData without a null check.
		AuthData = ((additionalData == null) ? new byte[0] : ByteArrayHelper.Clone(additionalData));
	}

	public static implicit operator CngCipherState(GcmCipherParameters aesGcm)
	{
		return aesGcm.CryptParams;
	}
}
