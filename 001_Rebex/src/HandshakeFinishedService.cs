/*
 * Computes and checks TLS Finished-style verify data. Each public operation first validates its
 * inputs, then calls DeriveVerifyData, which runs TlsPrf.ComputeHmac with the injected hash and
 * PRF providers over the base secret and transcript hash. Sign and ComputeMac return the derived
 * bytes. Verify and VerifyMac derive the expected value the same way and compare it with the
 * received bytes. The only state is a disposed flag, and after Dispose every public operation
 * throws through TlsThrowHelper.
 */
using System;
using System.Linq;
using Rebex.Security.Cryptography;

internal class HandshakeFinishedService : ISignatureVerifier, IMacVerifier, System.IDisposable
{
	readonly IPrfProvider deriver;
	readonly IHashProvider2 hashServiceProvider;
	bool disposed;
	public HandshakeFinishedService(IPrfProvider deriver, IHashProvider2 hashServiceProvider)
	{
		if (deriver == null)
			throw new System.ArgumentNullException("deriver");
		if (hashServiceProvider == null)
			throw new System.ArgumentNullException("hashServiceProvider");
		this.deriver = deriver;
		this.hashServiceProvider = hashServiceProvider;
	}
	public ByteSegment<byte> Sign(Secret baseKey, MessagesHash transcriptHash, HashingAlgorithmId hashAlgorithmId)
	{
		EnsureNotDisposed();
		// The secret must be initialized and non-empty, and the transcript hash must be non-empty;
		// otherwise ArgumentException is thrown before any derivation.
		if (!baseKey.IsInitialized || baseKey.Bytes.IsEmpty)
			throw new System.ArgumentException("baseKey");
		if (transcriptHash.Hash.IsEmpty)
			throw new System.ArgumentException("transcriptHash");
		return DeriveVerifyData(baseKey, transcriptHash, hashAlgorithmId);
	}
	public bool VerifyMac(Secret clientHandshakeTrafficSecret, MessagesHash transcriptHash, ByteSegment<byte> clientVerifyData, HashingAlgorithmId hashAlgorithmId)
	{
		EnsureNotDisposed();
		if (!clientHandshakeTrafficSecret.IsInitialized || clientHandshakeTrafficSecret.Bytes.IsEmpty)
			throw new System.ArgumentException("clientHandshakeTrafficSecret");
		if (transcriptHash.Hash.IsEmpty)
			throw new System.ArgumentException("transcriptHash");
		if (clientVerifyData.IsEmpty)
			throw new System.ArgumentException("clientVerifyData");
		ByteSegment<byte> expected = DeriveVerifyData(clientHandshakeTrafficSecret, transcriptHash, hashAlgorithmId);
		// Compares expected.Count bytes from offset 0 of both arrays, so the length of the derived
		// value sets how many bytes are checked.
		return ByteArrayHelper.AreEqual(expected.ToArray(), 0, clientVerifyData.ToArray(), 0, expected.Count);
	}
	public ByteSegment<byte> ComputeMac(Secret baseKey, MessagesHash transcriptHash, HashingAlgorithmId hashAlgorithmId)
	{
		EnsureNotDisposed();
		if (!baseKey.IsInitialized || baseKey.Bytes.IsEmpty)
			throw new System.ArgumentException("baseKey");
		if (transcriptHash.Hash.IsEmpty)
			throw new System.ArgumentException("transcriptHash");
		return DeriveVerifyData(baseKey, transcriptHash, hashAlgorithmId);
	}
	public bool Verify(Secret baseKey, MessagesHash transcriptHash, ByteSegment<byte> serverVerifyData, HashingAlgorithmId hashAlgorithmId)
	{
		EnsureNotDisposed();
		if (!baseKey.IsInitialized || baseKey.Bytes.IsEmpty)
			throw new System.ArgumentException("baseKey");
		if (transcriptHash.Hash.IsEmpty)
			throw new System.ArgumentException("transcriptHash");
		if (serverVerifyData.IsEmpty)
			throw new System.ArgumentException("serverVerifyData");
		ByteSegment<byte> expected = DeriveVerifyData(baseKey, transcriptHash, hashAlgorithmId);
		return ByteArrayHelper.AreEqual(expected.ToArray(), 0, serverVerifyData.ToArray(), 0, expected.Count);
	}
	/// <summary>
	/// Disposal only sets the flag; neither provider is released here.
	/// </summary>
	public void Dispose()
	{
		if (disposed)
			return;
		disposed = true;
	}
	protected virtual void EnsureNotDisposed()
	{
		if (disposed)
			TlsThrowHelper.ThrowDisposed(GetType());
	}
	protected void DisposeCore(bool disposing)
	{
	}
	/// <summary>
	/// All four public operations share this one derivation, so signing and verifying give the same
	/// bytes for the same secret, transcript hash and algorithm.
	/// </summary>
	ByteSegment<byte> DeriveVerifyData(Secret baseKey, MessagesHash transcriptHash, HashingAlgorithmId hashAlgorithmId)
	{
		return TlsPrf.ComputeHmac(hashServiceProvider, deriver, baseKey, transcriptHash, hashAlgorithmId);
	}
}
