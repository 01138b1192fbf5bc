/*
 * Opens one incoming GCM record in place and returns its plaintext length.
 */
using System;
using Rebex.Net;
using Rebex.Security.Cryptography;

internal class GcmRecordDecryptor : AeadRecordBase
{
    private readonly IGcmDecryptor decryptor;

    private long sequence;

    public GcmRecordDecryptor(IGcmDecryptor decryptor, byte[] iv) : base(iv)
    {
        this.decryptor = decryptor;
    }

    public override int Transform(byte[] data, int length)
    {
        decryptor.SetAuthTag(data, length - 16, 16);
        Array.Copy(data, 5, nonce, 4, 8);
        // Drops the 8-byte explicit nonce and the 16-byte tag, so 129 bytes become 105, which is a
        // 100-byte body.
        length = length - 24;
        data[3] = (byte)((length - 5) >> 8);
        data[4] = (byte)(length - 5);
        Array.Copy(data, 0, additionalData, 8, 5);
        // The sequence is counted before decrypting, so it advances even when the record fails.
        ByteArrayHelper.WriteInt64(additionalData, 0, sequence);
        sequence++;
        decryptor.SetIV(nonce);
        decryptor.SetAuthData(additionalData);
        int resultLength;
        try
        {
            // The plaintext moves down from offset 13 to offset 5, over the explicit nonce.
            resultLength = decryptor.TransformFinalBlock(data, 13, length - 5, data, 5);
            resultLength = resultLength + 5;
        }
        catch (Exception ex)
        {
            throw new TlsException(AlertDescription.DecryptionFailed, ex);
        }
        return resultLength;
    }

    public override void ReleaseResources()
    {
        decryptor.Dispose();
    }
}
