/*
 * Converts DSA keys between DSA key blobs and PKCS key-info objects. Encoding validates the
 * DSAParameters and sizes the blob from the header and parameter lengths. It then writes the
 * header fields, the seed and counter (or a filler), Q, P, G, Y and, for private keys, X. Decoding
 * reads the same layout back into DSAParameters.
 */
using Rebex.Security.Cryptography.Pkcs;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using DsaKeyBlobHeader = BCryptNative.DsaKeyBlobHeader;

internal class DsaKeyConverter : IKeyCodec, IPrivateKeyCodec, IPublicKeyCodec
{
    public PrivateKeyInfo DecodePrivateKey(byte[] keyBlob)
    {
        var parameters = ReadBlob(keyBlob, true);

        return new PrivateKeyInfo(parameters);
    }

    public byte[] EncodePrivateKey(PrivateKeyInfo privateKeyInfo)
    {
        if (privateKeyInfo == null)
            throw new ArgumentNullException(nameof(privateKeyInfo));

        var parameters = privateKeyInfo.GetPrivateDSAParameters();

        return WriteBlob(ref parameters, true);
    }

    public PublicKeyInfo DecodePublicKey(byte[] keyBlob)
    {
        var parameters = ReadBlob(keyBlob, false);

        return new PublicKeyInfo(parameters);
    }

    public byte[] EncodePublicKey(PublicKeyInfo publicKeyInfo)
    {
        if (publicKeyInfo == null)
            throw new ArgumentNullException(nameof(publicKeyInfo));

        var parameters = publicKeyInfo.GetDSAParameters();

        return WriteBlob(ref parameters, false);
    }

    private byte[] WriteBlob(ref DSAParameters parameters, bool includePrivate)
    {
        DsaBlobValidator.ValidateKeyParts(ref parameters, includePrivate);

        if (includePrivate)
            DsaBlobValidator.ValidateParameters(ref parameters);

        // Q's length sets the group size. P's length sets the key size, which ReadBlob also uses
        // as the length of G and Y.
        int groupSize = parameters.Q.Length;
        int keySize = parameters.P.Length;

        int headerSize = Marshal.SizeOf(typeof(DsaKeyBlobHeader));
        // Without a real seed and a positive counter, the seed slot is as long as Q, matching the
        // filler written below.
        int seedSize = parameters.Seed != null && parameters.Counter > 0 ? parameters.Seed.Length : groupSize;

        int blobSize = headerSize + seedSize + groupSize + parameters.P.Length + parameters.G.Length + keySize;
        if (includePrivate)
            blobSize += parameters.X.Length;

        byte[] blob = new byte[blobSize];
        ByteWriter writer = new ByteWriter(blob);

        int magic = includePrivate ? 844517444 : 843206724;
        writer.WriteInt32(magic);
        writer.WriteInt32(keySize);

        // The hash kind comes from Q's length; for example, a 32-byte Q writes Sha256. A Q of any
        // length other than 20, 32 or 64 throws.
        var hashKind = BCryptHelper.GetHashKind(groupSize);
        writer.WriteInt32((int)hashKind);
        writer.WriteInt32(1);

        if (parameters.Counter > 0 && parameters.Seed != null)
        {
            writer.WriteUInt32(parameters.Seed.Length);
            writer.WriteInt32(groupSize);
            // The counter is written big-endian, which ReadBlob reverses with ReadBigEndianInt32.
            writer.WriteBytes(new byte[] { (byte)(parameters.Counter >> 24), (byte)(parameters.Counter >> 16), (byte)(parameters.Counter >> 8), (byte)parameters.Counter });
            writer.WriteBytes(parameters.Seed);
        }
        else
        {
            writer.WriteInt32(groupSize);
            writer.WriteInt32(groupSize);
            // Without seed data, 0xff bytes cover the four counter bytes plus a seed of group
            // size.
            writer.Fill(0xff, groupSize + 4);
        }

        writer.WriteBytes(parameters.Q);
        writer.WriteBytes(parameters.P);
        writer.WriteBytes(parameters.G);

        if (includePrivate)
        {
            // A private key without Y leaves that slot unwritten, so the layout keeps its size.
            if (parameters.Y != null)
                writer.WriteBytes(parameters.Y);
            else
                writer.Skip(keySize);
            writer.WriteBytes(parameters.X);
        }
        else
        {
            writer.WriteBytes(parameters.Y);
        }

        return blob;
    }

    private DSAParameters ReadBlob(byte[] keyBlob, bool includePrivate)
    {
        if (keyBlob == null)
            throw new ArgumentNullException(nameof(keyBlob));

        var parameters = new DSAParameters();
        var reader = new ByteWriter(keyBlob);

        DsaBlobValidator.ValidateBlobHeader(reader, includePrivate);

        var keySize = reader.ReadInt32();

        // The hash kind and the field that follows it are read and discarded.
        reader.ReadInt32();
        reader.ReadInt32();

        var seedLength = reader.ReadInt32();
        var groupSize = reader.ReadInt32();

        var counter = reader.ReadBigEndianInt32();
        var seed = reader.ReadBytes(seedLength);
        var q = reader.ReadBytes(groupSize);
        var p = reader.ReadBytes(keySize);
        var g = reader.ReadBytes(keySize);
        var y = reader.ReadBytes(keySize);
        // X is read with the group size; for private blobs it was written after Y.
        var x = includePrivate ? reader.ReadBytes(groupSize) : null;

        parameters.Counter = counter;
        parameters.Seed = seed;
        parameters.P = p;
        parameters.Q = q;
        parameters.G = g;
        parameters.Y = y;

        if (includePrivate)
        {
            parameters.X = x;
        }

        return parameters;
    }
}
