/*
 * Keeps the 8-byte record sequence number and computes the record MAC over it, for use by
 * block-cipher encryptors and decryptors.
 */
using System;
using Rebex.Net;
using Rebex.Security.Cryptography;

internal abstract class RecordMacBase : TransformBase
{
    private byte[] sequence;
    private IHashTransform hmacTransform;

    public TlsProtocol Protocol => protocol;

    public byte[] SequenceNumber => sequence;

    private TlsProtocol protocol;

    public RecordMacBase(IHashTransform hmac, TlsProtocol protocol)
    {
        sequence = new byte[8];
        hmacTransform = hmac;
        this.protocol = protocol;
    }

    /// <summary>
    /// Adds one to the big-endian counter with carry: 00..00 FF becomes 00..01 00, and a counter
    /// whose bytes are all 255 rolls over to zero.
    /// </summary>
    public void IncrementSequenceNumber()
    {
        for (int i = 7; i >= 0; i--)
        {
            if (sequence[i] < 255)
            {
                ++sequence[i];
                return;
            }
            sequence[i] = 0;
        }
        Array.Clear(sequence, 0, 8);
    }

    public byte[] ComputeMac(byte[] data, int start, int length)
    {
        hmacTransform.Reset();
        hmacTransform.Process(sequence, 0, 8);
        // From TLS 1.0 on, the MAC covers the whole record including its 5-byte header; for SSL
        // 3.0 the two version bytes at offsets 1 and 2 are skipped.
        if (protocol >= TlsProtocol.TLS10)
        {
            hmacTransform.Process(data, start, length);
        }
        else
        {
            hmacTransform.Process(data, start, 1);
            hmacTransform.Process(data, start + 3, length - 3);
        }
        return hmacTransform.GetHash();
    }

    public override void ReleaseResources()
    {
        hmacTransform.Dispose();
        base.ReleaseResources();
    }
}
