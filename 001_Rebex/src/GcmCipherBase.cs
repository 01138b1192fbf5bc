/*
 * Common part of the TLS 1.3 record protection streams over one AES-GCM transform: the static IV
 * of the traffic keys, the per-record nonce (Counter, the IV xor the record sequence number), the
 * record header as additional data, and the record text transformed in place. The tag is 16 bytes.
 */
using System;
using Rebex.Security.Cryptography;

internal abstract class GcmCipherBase : ICipherStream, IDisposable
{
    private static readonly TagLength GcmTagLength = new TagLength(16);

    private readonly IGcmTransform transform;
    private readonly byte[] headerBuffer;
    private ByteSegment<byte> iv;
    private ByteSegment<byte> counter;
    private bool disposed;

    protected GcmCipherBase(IGcmTransform transform)
    {
        if (transform == null)
            throw new ArgumentNullException("transform");
        this.transform = transform;
        headerBuffer = new byte[5];
    }

    /// <summary>
    /// Gets the tag length.
    /// </summary>
    public TagLength Cipher
    {
        get { return GcmTagLength; }
    }

    /// <summary>
    /// Gets the AES-GCM transform.
    /// </summary>
    protected IGcmTransform Transform
    {
        get { return transform; }
    }

    /// <summary>
    /// Gets the static IV of the traffic keys.
    /// </summary>
    protected ByteSegment<byte> Iv
    {
        get { return iv; }
    }

    /// <summary>
    /// Gets or sets the nonce of the current record.
    /// </summary>
    protected ByteSegment<byte> Counter
    {
        get { return counter; }
        set { counter = value; }
    }

    /// <summary>
    /// Sets the additional data (the record header) of the next record.
    /// </summary>
    public void Initialize(AeadAdditionalData2 additionalData)
    {
        EnsureNotDisposed();
        ByteSegment<byte> data = additionalData;
        transform.SetAuthData(data.ToArray());
    }

    /// <summary>
    /// Gets a writer over this stream's buffer for the record header.
    /// </summary>
    public ByteWriter Flush()
    {
        EnsureNotDisposed();
        return new ByteWriter(headerBuffer);
    }

    /// <summary>
    /// Transforms the record text (encrypts, or decrypts and checks the tag) into output.
    /// </summary>
    public int Encrypt(ByteSegment<byte> input, ByteSegment<byte> output)
    {
        EnsureNotDisposed();
        return transform.TransformFinalBlock(input.Array, input.Offset, input.Count, output.Array, output.Offset);
    }

    /// <summary>
    /// Transforms the record text into a new buffer.
    /// </summary>
    public ByteSegment<byte> Decrypt(ByteSegment<byte> input)
    {
        EnsureNotDisposed();
        byte[] output = new byte[input.Count];
        int length = transform.TransformFinalBlock(input.Array, input.Offset, input.Count, output, 0);
        return ((ByteSegment<byte>)output).Slice(0, length);
    }

    public void Dispose()
    {
        if (disposed)
            return;
        Dispose(true);
        disposed = true;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
            transform.Dispose();
    }

    /// <summary>
    /// Sets the static IV; the record nonces are derived from it.
    /// </summary>
    protected void ApplyIv(ByteSegment<byte> value)
    {
        iv = value.ToArray();
        counter = new byte[iv.Count];
    }

    protected void EnsureNotDisposed()
    {
        if (disposed)
            TlsThrowHelper.ThrowDisposed(GetType());
    }
}
