/*
 * Creates AES-GCM transforms for TLS records: AES in ECB mode from the platform drives the
 * managed GCM engine (a table multiplier from MultiplierFactory).
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;

internal static class AesGcmAead
{
    public static IGcmEncryptor CreateAeadEncryptionTransform(byte[] key, NonceLength nonceLength, TagLength tagLength)
    {
        return new AuthenticatedCipherTransform(CreateEngine(key), tagLength);
    }

    public static IGcmDecryptor CreateAeadDecryptionTransform(byte[] key, NonceLength nonceLength, TagLength tagLength)
    {
        return new AuthenticatedDecipherTransform(CreateEngine(key), tagLength);
    }

    private static MultiplierBase CreateEngine(byte[] key)
    {
        if (key == null)
            throw new ArgumentNullException("key");
        using (Aes aes = Aes.Create())
        {
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            return MultiplierFactory.Create(aes.CreateEncryptor(key, null));
        }
    }
}
