/*
 * Derives key material from a CNG secret agreement between the private and public key handles
 * given at construction. DeriveKeyMaterial picks HASH, HMAC or TLS_PRF by name. Each path creates
 * a fresh secret, collects optional parameter buffers in a list, and hands the list, the secret
 * and the KDF name to DeriveFromSecret, disposing the secret afterwards. Dispose releases the
 * public key handle and then defers to the base class.
 */
using Rebex.Security.Cryptography;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using KdfBufferType = BCryptNative.KdfBufferType;
using KeyHandle = BCryptNative.KeyHandle;
using SecretHandle = BCryptNative.SecretHandle;

[SecuritySafeCritical]
internal partial class BCryptKeyDeriver : KeyMaterialDeriver
{
    private const int TlsSeedLength = 64;

    private readonly KeyHandle publicKey;
    private readonly KeyHandle privateKey;
    /// <summary>
    /// Holds the secret most recently created by CreateSecret; each derivation disposes it when
    /// done.
    /// </summary>
    private SecretHandle secret;

    public BCryptKeyDeriver(KeyHandle privateKey, KeyHandle publicKey)
    {
        this.privateKey = privateKey;
        this.publicKey = publicKey;
    }

    [SecuritySafeCritical]
    private void ReleasePublicKey()
    {
        publicKey.Dispose();
    }

    internal override void Dispose(bool disposing)
    {
        // Only the managed disposal path releases the public key; the finalizer path goes straight
        // to the base class.
        if (disposing)
            ReleasePublicKey();

        base.Dispose(disposing);
    }

    public override byte[] DeriveKeyMaterial(KeyDerivationParameters parameters)
    {
        switch (parameters.KeyDerivationFunction)
        {
            case "HASH":
                return DeriveHash(parameters);
            case "HMAC":
                return DeriveHmac(parameters);
            case "TLS_PRF":
                return DeriveTlsPrf(parameters);
        }

        // Any other KDF name yields null rather than an exception.
        return null;
    }

    private byte[] DeriveHmac(KeyDerivationParameters parameters)
    {
        using (var secretHandle = CreateSecret())
        {
            var buffers = new List<NativeBuffer>();

            AddHashAlgorithm(parameters, buffers);
            AddSecretPrepend(parameters, buffers);
            AddSecretAppend(parameters, buffers);

            // A null or empty HMAC key adds no buffer, like the other optional inputs.
            if (parameters.HmacKey != null && parameters.HmacKey.Length != 0)
            {
                var hmacKeyBuffer = new NativeBuffer(KdfBufferType.HmacKey, parameters.HmacKey);
                buffers.Add(hmacKeyBuffer);
            }

            return DeriveFromSecret(buffers, secretHandle, "HMAC");
        }
    }

    private byte[] DeriveTlsPrf(KeyDerivationParameters parameters)
    {
        // TLS_PRF needs a non-empty label and a seed of exactly 64 bytes; anything else throws
        // before any secret is agreed.
        if (parameters.TlsLabel == null || parameters.TlsLabel.Length == 0)
            throw new CryptographicException("Label required.");

        if (parameters.TlsSeed == null || parameters.TlsSeed.Length != TlsSeedLength)
            throw new CryptographicException("Invalid seed.");

        using (var secretHandle = CreateSecret())
        {
            var buffers = new List<NativeBuffer>();

            var labelBuffer = new NativeBuffer(KdfBufferType.TlsPrfLabel, parameters.TlsLabel);
            var seedBuffer = new NativeBuffer(KdfBufferType.TlsPrfSeed, parameters.TlsSeed);

            buffers.AddRange(new NativeBuffer[] { labelBuffer, seedBuffer });

            // A protocol value of zero leaves the protocol buffer out.
            if (parameters.TlsProtocol != 0)
            {
                var protocolBuffer = new NativeBuffer(KdfBufferType.TlsPrfProtocol, parameters.TlsProtocol);
                buffers.Add(protocolBuffer);
            }

            AddHashAlgorithm(parameters, buffers);

            return DeriveFromSecret(buffers, secretHandle, "TLS_PRF");
        }
    }

    private byte[] DeriveHash(KeyDerivationParameters parameters)
    {
        using (var secretHandle = CreateSecret())
        {
            var buffers = new List<NativeBuffer>();

            AddHashAlgorithm(parameters, buffers);

            AddSecretPrepend(parameters, buffers);
            AddSecretAppend(parameters, buffers);

            return DeriveFromSecret(buffers, secretHandle, "HASH");
        }
    }

    private static void AddSecretAppend(KeyDerivationParameters parameters, List<NativeBuffer> buffers)
    {
        // Null and empty arrays are treated alike: no buffer is added.
        if (parameters.SecretAppend != null && parameters.SecretAppend.Length != 0)
        {
            var appendBuffer = new NativeBuffer(KdfBufferType.SecretAppend, parameters.SecretAppend);
            buffers.Add(appendBuffer);
        }
    }

    private static void AddSecretPrepend(KeyDerivationParameters parameters, List<NativeBuffer> buffers)
    {
        if (parameters.SecretPrepend != null && parameters.SecretPrepend.Length != 0)
        {
            var prependBuffer = new NativeBuffer(KdfBufferType.SecretPrepend, parameters.SecretPrepend);
            buffers.Add(prependBuffer);
        }
    }

    private static void AddHashAlgorithm(KeyDerivationParameters parameters, List<NativeBuffer> buffers)
    {
        // The default enum value means no hash was chosen, so no buffer is added. Otherwise the
        // enum member's name is passed as the algorithm string.
        if (parameters.HashAlgorithm != default(KeyDerivationHashAlgorithm))
        {
            var hashBuffer = new NativeBuffer(KdfBufferType.HashAlgorithm, parameters.HashAlgorithm.ToString());
            buffers.Add(hashBuffer);
        }
    }

    private static void CheckStatus(uint status)
    {
        BCryptNative.ThrowOnError(status);
    }

    private SecretHandle CreateSecret()
    {
        // Agreement takes the private key first and the peer public key second; a failing status
        // throws before the handle is returned.
        var status = BCryptNative.SecretAgreement(privateKey, publicKey, out secret, 0);
        CheckStatus(status);

        return secret;
    }
}
