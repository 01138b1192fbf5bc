/*
 * Computes a PSK binder. CreateSignature hashes the raw transcript bytes with the requested
 * algorithm, passes that hash and the base secret to TlsPrf.ComputeHmac, and wraps the result in a
 * PskBinder. After Dispose, CreateSignature throws.
 */
using System;
using Rebex.Security.Cryptography;

internal class ResumptionSecretDeriver : ISignatureCreator, System.IDisposable
{
	readonly IHashProvider2 hashServiceProvider;
	readonly IPrfProvider deriver;
	bool disposed;
	public ResumptionSecretDeriver(IHashProvider2 hashServiceProvider, IPrfProvider deriver)
	{
		if (hashServiceProvider == null)
			throw new System.ArgumentNullException("hashServiceProvider");
		if (deriver == null)
			throw new System.ArgumentNullException("deriver");
		this.hashServiceProvider = hashServiceProvider;
		this.deriver = deriver;
		disposed = false;
	}
	public PskBinder CreateSignature(Secret baseKey, ByteSegment<byte> transcriptRawData, HashingAlgorithmId hashAlgorithmId)
	{
		EnsureNotDisposed();
		// Only initialization is checked here, not whether the secret bytes are empty.
		if (!baseKey.IsInitialized)
			throw new System.ArgumentException("baseKey");
		if (transcriptRawData.IsEmpty)
			throw new System.ArgumentException("transcriptRawData");
		IHashContext hash = hashServiceProvider.CreateHash(hashAlgorithmId);
		try
		{
			MessagesHash transcriptHash = hash.Update(transcriptRawData);
			ByteSegment<byte> binderValue = TlsPrf.ComputeHmac(hashServiceProvider, deriver, baseKey, transcriptHash, hashAlgorithmId);
			PskBinder binder = new PskBinder(binderValue);
			return binder;
		}
		finally
		{
			// The hash context is released whether the binder computation succeeds or throws.
			if (hash != null)
				hash.Dispose();
		}
	}
	public void Dispose()
	{
		disposed = true;
	}
	void EnsureNotDisposed()
	{
		if (disposed)
			TlsThrowHelper.ThrowDisposed(GetType());
	}
}
