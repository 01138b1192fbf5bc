/*
 * Seals one outgoing record with GCM in place.
 */
using System;
using Rebex.Security.Cryptography;

internal class GcmRecordEncryptor : AeadRecordBase
{
    private readonly IGcmEncryptor encryptor;

    private long sequence;

    public GcmRecordEncryptor(IGcmEncryptor encryptor, byte[] iv) : base(iv)
    {
        this.encryptor = encryptor;
    }

    public override int Transform(byte[] output, int length)
    {
        // The additional data is the 8-byte sequence plus the 5-byte plaintext header, and the
        // same 8 bytes become the explicit nonce part after the IV's first 4 bytes.
        ByteArrayHelper.WriteInt64(additionalData, 0, sequence);
        sequence++;

        Array.Copy(output, 0, additionalData, 8, 5);
        encryptor.SetAuthData(additionalData);
        Array.Copy(additionalData, 0, nonce, 4, 8);
        encryptor.SetIV(nonce);

        int offset = 13;
        // The ciphertext goes at offset 13, leaving room for the explicit nonce, so a 100-byte
        // body ends at 113 before the tag is added.
        int resultLength = encryptor.TransformFinalBlock(output, 5, length - 5, output, offset);
        resultLength = resultLength + encryptor.CopyAuthTagTo(output, offset + resultLength);
        resultLength = resultLength + offset;

        output[3] = (byte)((resultLength - 5) >> 8);
        output[4] = (byte)(resultLength - 5);
        Array.Copy(additionalData, 0, output, 5, 8);

        return resultLength;
    }

    public override void ReleaseResources()
    {
        encryptor.Dispose();
    }
}
