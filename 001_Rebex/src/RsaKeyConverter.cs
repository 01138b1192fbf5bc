/*
 * Builds an RSA public key blob from the RSA parameters of a PublicKeyInfo. Decoding is not
 * supported and throws.
 */
using Rebex.Security.Cryptography.Pkcs;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal class RsaKeyConverter : IPublicKeyCodec
{
    public PublicKeyInfo DecodePublicKey(byte[] keyBlob)
    {
        throw new NotSupportedException();
    }

    public byte[] EncodePublicKey(PublicKeyInfo publicKeyInfo)
    {
        if (publicKeyInfo == null)
            throw new ArgumentNullException(nameof(publicKeyInfo));

        var parameters = publicKeyInfo.GetRSAParameters();

        return WriteBlob(ref parameters);
    }

    private byte[] WriteBlob(ref RSAParameters parameters)
    {
        RsaParameterHelper.Validate(ref parameters);

        int headerSize = Marshal.SizeOf(typeof(RsaBlobHeader.PublicKeyStruct));
        int blobSize = headerSize + parameters.Modulus.Length;

        byte[] blob = new byte[blobSize];
        ByteWriter writer = new ByteWriter(blob);

        writer.WriteByte(6);
        writer.WriteByte(2);
        writer.WriteInt16(0);
        writer.WriteInt32(41984);
        writer.WriteInt32(826364754);
        // The bit length is the modulus byte count times eight, so a 256-byte modulus gives 2048.
        int bitLength = parameters.Modulus.Length * 8;
        writer.WriteInt32(bitLength);
        byte[] exponent = new byte[4];
        // The big-endian exponent is right-aligned in four bytes and then reversed: {01,00,01}
        // becomes {00,01,00,01} and is written as {01,00,01,00}. An exponent longer than four
        // bytes makes Array.Copy throw.
        Array.Copy(parameters.Exponent, 0, exponent, exponent.Length - parameters.Exponent.Length, parameters.Exponent.Length);
        Array.Reverse(exponent, 0, exponent.Length);
        writer.WriteBytes(exponent);
        // The modulus is reversed into little-endian order as well.
        byte[] modulus = ByteArrayHelper.CopyRange(parameters.Modulus, 0, parameters.Modulus.Length);
        Array.Reverse(modulus, 0, modulus.Length);
        writer.WriteBytes(modulus);

        return writer.ToArray();
    }
}
