/*
 * Converts DSA keys between Rebex PrivateKeyInfo/PublicKeyInfo objects and flat byte blobs. The
 * blob layout is magic, key length, counter, seed, Q, P, G, Y and, for private keys, X. Encoding
 * takes DSAParameters from the key info, validates them through DsaBlobValidator and writes the
 * fields in that order. Decoding checks the magic and reads the fields back in the same order, so
 * the writer and the reader must keep one field order.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

/// <summary>
/// Serializes a DSA key to an NCRYPT_DSAKEY_BLOB using byte arrays.
/// </summary>
internal class DsaKeyInfoConverter : IKeyCodec, IPrivateKeyCodec, IPublicKeyCodec
{
    /// <summary>
    /// The seed, Q and X are read as fixed 20-byte fields. Only P, G and Y use the length stored in
    /// the blob.
    /// </summary>
    private const int SeedLength = 20;
    private const int PrivateKeyLength = 20;

    /// <inheritdoc />
    public Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo DecodePrivateKey(byte[] keyBlob)
    {
        var parameters = ReadKeyBlob(keyBlob, true);
        return new Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo(parameters);
    }

    /// <inheritdoc />
    public byte[] EncodePrivateKey(Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo privateKeyInfo)
    {
        if (privateKeyInfo == null)
            throw new ArgumentNullException(nameof(privateKeyInfo));

        var parameters = privateKeyInfo.yrhw();
        return WriteKeyBlob(ref parameters, true);
    }

    /// <inheritdoc />
    public Rebex.Security.Cryptography.Pkcs.PublicKeyInfo DecodePublicKey(byte[] keyBlob)
    {
        var parameters = ReadKeyBlob(keyBlob, false);
        return new Rebex.Security.Cryptography.Pkcs.PublicKeyInfo(parameters);
    }

    /// <inheritdoc />
    public byte[] EncodePublicKey(Rebex.Security.Cryptography.Pkcs.PublicKeyInfo publicKeyInfo)
    {
        if (publicKeyInfo == null)
            throw new ArgumentNullException(nameof(publicKeyInfo));

        var parameters = publicKeyInfo.GetDSAParameters();
        return WriteKeyBlob(ref parameters, false);
    }

    private byte[] WriteKeyBlob(ref DSAParameters parameters, bool isPrivate)
    {
        DsaBlobValidator.ValidateKeyParts(ref parameters, isPrivate);
        if (isPrivate) DsaBlobValidator.ValidateParameters(ref parameters);

        // The third term covers Y, which is given the length of P. For a 128-byte P, a public blob
        // is the header struct size plus 128 + 128 + 128 bytes, and a private blob adds 20 more
        // for X.
        var length = parameters.P.Length;
        var blobSize =
            Marshal.SizeOf(typeof(BCryptNative.jers)) +
            parameters.P.Length +
            parameters.G.Length +
            length;

        if (isPrivate) blobSize += PrivateKeyLength; // X.
        var keyBlob = new byte[blobSize];

        ByteWriter w = new ByteWriter(keyBlob);

        var magic = isPrivate ? DsaBlobValidator.DsaPrivateMagic : DsaBlobValidator.DsaPublicMagic;
        w.gpjt(magic);
        w.gpjt(parameters.P.Length);
        // A counter of zero or less, or a missing seed, fills the 24 bytes (4*6) with 0xFF.
        // Otherwise those bytes hold the 4-byte counter and the 20-byte seed.
        if (parameters.Counter <= 0 || parameters.Seed == null)
            w.gpjq(0xFF, 4*6);
        else
        {
            w.gpjt(parameters.Counter);
            w.gpjv(parameters.Seed);
        }

        w.gpjv(parameters.Q);

        w.gpjv(parameters.P);
        w.gpjv(parameters.G);

        if (isPrivate)
        {
            // When a private key has no Y, a length-sized filler is written in its place. This
            // keeps X at the offset the reader expects.
            if (parameters.Y != null)
                w.gpjv(parameters.Y);
            else
                w.gpjp(length);
            w.gpjv(parameters.X);
        }
        else
            w.gpjv(parameters.Y);

        return keyBlob;
    }

    /// <summary>
    /// Reads fields strictly in write order. P, G and Y use the size field from the blob, while the
    /// seed, Q and X have fixed lengths. In a private blob, Y is still read before X.
    /// </summary>
    private DSAParameters ReadKeyBlob(byte[] keyBlob, bool isPrivate)
    {
        if (keyBlob == null)
            throw new ArgumentNullException(nameof(keyBlob));

        var parameters = new DSAParameters();

        ByteWriter r = new ByteWriter(keyBlob);

        DsaBlobValidator.ValidateBlobHeader(r, isPrivate);

        // This single size field governs P, G and Y alike. For example, a value of 128 reads 384
        // bytes across those three fields.
        var cbLength = r.gpkd();

        var counter = r.gpkd();
        var pSeed = r.qmti(SeedLength);
        var q = r.qmti(SeedLength);

        var p = r.qmti(cbLength);
        var g = r.qmti(cbLength);

        var pubOrPrivKey = r.qmti(cbLength);

        var privkey = isPrivate
            ? r.qmti(PrivateKeyLength)
            : null;

        parameters.Counter = counter;
        parameters.Seed = pSeed;
        parameters.P = p;
        parameters.Q = q;
        parameters.G = g;
        parameters.Y = pubOrPrivKey;
        if (isPrivate)
            parameters.X = privkey;

        return parameters;
    }
}
