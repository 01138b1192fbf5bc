/*
 * Encrypts one outgoing record in place. It computes the MAC over the plaintext record, then
 * either adds padding and an IV block when the flag is set or simply appends the MAC. Finally it
 * rewrites the header length and advances the sequence number. The buffer must have spare room
 * past the given length for the MAC, the padding and one block.
 */
using System;
using System.Security.Cryptography;
using Rebex.Net;
using Rebex.Security.Cryptography;

internal class BlockCipherEncryptor2 : RecordMacBase
{
    public override System.Security.Cryptography.ICryptoTransform CryptoTransform
    {
        get { return transform; }
    }

    System.Security.Cryptography.ICryptoTransform transform;

    bool useExplicitIV;

    int blockSize;

    public override int Transform(byte[] output, int length)
    {
        byte[] hmac = ComputeMac(output, 0, length);
        int length2;

        if (useExplicitIV)
        {
            // Pads the body, the MAC and the length byte to a whole block: with block 16, body 20
            // and MAC 20, 41 % 16 = 9, so padding is 7 and the new body is 48 bytes.
            int padding = (blockSize - (length - 5 + hmac.Length + 1) % blockSize) % blockSize;
            length2 = length + hmac.Length + 1 + padding;

            Array.Copy(hmac, 0, output, length, hmac.Length);

            switch (Protocol)
            {
                case TlsProtocol.TLS11:
                case TlsProtocol.TLS12:
                    // TLS 1.1 and 1.2 move the body and MAC up by one block and fill the gap at
                    // offset 5 with a random IV; every padding byte holds the padding value.
                    Array.Copy(output, 5, output, 5 + blockSize, length - 5 + hmac.Length);
                    length += blockSize;
                    length2 += blockSize;
                    SecureRandom.FillRandom(output, 5, blockSize);
                    for (int i = 0; i <= padding; i++)
                    output[length + hmac.Length + i] = (byte)padding;
                    break;

                case TlsProtocol.TLS10:
                    for (int i = 0; i <= padding; i++)
                    output[length + hmac.Length + i] = (byte)padding;
                    break;

                // SSL 3.0 uses random padding bytes, and only the last byte carries the count.
                case TlsProtocol.SSL30:
                    SecureRandom.FillRandom(output, length + hmac.Length, padding);
                    output[length + hmac.Length + padding] = (byte)padding;
                    break;
            }

            transform.TransformBlock(output, 5, length2 - 5, output, 5);
        }
        else
        {
            length2 = length + hmac.Length;

            transform.TransformBlock(output, 5, length - 5, output, 5);
            transform.TransformBlock(hmac, 0, hmac.Length, output, length);
        }

        output[3] = (byte)((length2 - 5) >> 8);
        output[4] = (byte)(length2 - 5);

        IncrementSequenceNumber();

        return length2;
    }

    public override void ReleaseResources()
    {
        transform.Dispose();
        base.ReleaseResources();
    }

    public BlockCipherEncryptor2(System.Security.Cryptography.ICryptoTransform transform, IHashTransform hmac, TlsProtocol protocol, bool useExplicitIV, int blockSize) : base(hmac, protocol)
    {
        this.transform = transform;
        this.useExplicitIV = useExplicitIV;
        this.blockSize = blockSize;
    }
}
