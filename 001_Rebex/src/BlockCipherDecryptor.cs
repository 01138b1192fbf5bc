/*
 * Decrypts one incoming block-cipher or stream-cipher record in place, strips the padding and the
 * IV block, and checks the MAC. Padding and MAC mismatches both end in the same BadRecordMac
 * alert.
 */
using Rebex.Net;
using Rebex.Security.Cryptography;
using System;

internal class BlockCipherDecryptor : RecordMacBase
{
    private System.Security.Cryptography.ICryptoTransform transform;

    private int macLength;

    private bool useExplicitIV;

    private int blockSize;

    public override System.Security.Cryptography.ICryptoTransform CryptoTransform => transform;

    public override int Transform(byte[] data, int length)
    {
        try
        {
            transform.TransformBlock(data, 5, length - 5, data, 5);
        }
        catch (Exception ex)
        {
            throw new TlsException(AlertDescription.DecryptionFailed, ex);
        }

        int result = length - macLength;
        // A padding mismatch only sets this flag, so the failure is reported together with the MAC
        // check.
        bool flag = false;
        if (useExplicitIV)
        {
            // Example with TLS 1.2, block 16, MAC 20 and a 64-byte body ending in 7: 69 - 20 = 49,
            // minus 8 padding bytes = 41, minus the IV block = 25, which leaves 20 bytes of
            // content.
            byte paddingLength = data[length - 1];
            result = result - (paddingLength + 1);
            if (result < 5)
                throw new TlsException(AlertDescription.BadRecordMac);
            if (Protocol >= TlsProtocol.TLS10)
            {
                for (int i = result + macLength; i < length; i++)
                {
                    if (data[i] != paddingLength)
                        flag = true;
                }
            }
            if (Protocol >= TlsProtocol.TLS11)
            {
                result = result - blockSize;
                if (result < 5)
                    throw new TlsException(AlertDescription.BadRecordMac);
                Array.Copy(data, 5 + blockSize, data, 5, result - 5 + macLength);
            }
        }

        // The header must carry the plaintext length before the MAC is computed, because the MAC
        // covers the header.
        data[3] = (byte)((result - 5) >> 8);
        data[4] = (byte)(result - 5);
        byte[] hmac = ComputeMac(data, 0, result);
        for (int i = 0; i < macLength; i++)
        {
            if (data[result + i] != hmac[i])
                flag = true;
        }
        if (flag)
            throw new TlsException(AlertDescription.BadRecordMac);

        // The sequence number advances only after a record passes all checks.
        IncrementSequenceNumber();
        return result;
    }

    public override void ReleaseResources()
    {
        transform.Dispose();
        base.ReleaseResources();
    }

    public BlockCipherDecryptor(System.Security.Cryptography.ICryptoTransform transform, IHashTransform hmac, TlsProtocol protocol, bool useExplicitIV, int blockSize) : base(hmac, protocol)
    {
        this.transform = transform;
        macLength = hmac.GetHashSize();
        this.useExplicitIV = useExplicitIV;
        this.blockSize = blockSize;
    }
}
