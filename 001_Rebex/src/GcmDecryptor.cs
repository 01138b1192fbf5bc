using System;
using Rebex.Security.Cryptography;

/// <summary>
/// Opens protected TLS 1.3 records with AES-GCM: the nonce of each record is the static IV xor the
/// record's sequence number, and the record's tag is checked while decrypting.
/// </summary>
internal class GcmDecryptor : GcmCipherBase, IClientStream, IServerStream, IHandshakeStream, ICipherStream, IDisposable
{
	private readonly IGcmDecryptor decryptor;

	public GcmDecryptor(IGcmDecryptor decryptor) : base(decryptor)
	{
		this.decryptor = decryptor;
	}

	public void SetIv(InitializationVector iv)
	{
		EnsureNotDisposed();
		iv.ThrowIfNotInitialized();
		ApplyIv((ByteSegment<byte>)iv);
	}

	public void SetIv(CipherKey key)
	{
		EnsureNotDisposed();
		key.ThrowIfInvalid();
		ApplyIv((ByteSegment<byte>)key);
	}

	public void SetAuthTag(AeadAuthTag tag)
	{
		EnsureNotDisposed();
		ByteSegment<byte> tagBytes = tag;
		decryptor.SetAuthTag(tagBytes.Array, tagBytes.Offset, tagBytes.Count);
	}

	public void UpdateCounter(IRecordCounter counter)
	{
		EnsureNotDisposed();
		Counter = CounterNonce.ApplyCounter(Iv, Counter, counter.SequenceNumber);
		ByteSegment<byte> nonce = Counter;
		Transform.SetIV(nonce.ToArray());
	}
}
