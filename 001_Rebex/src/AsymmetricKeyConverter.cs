/*
 * Converts asymmetric key material between key blobs and PKCS key-info objects for one key,
 * described by the CngKeyDescriptor and KeySize given to the constructor. Decoding strips the blob
 * with AlgorithmTagMapper and pairs the bytes with an algorithm identifier looked up from the
 * descriptor name. Encoding goes the other way: it builds a blob from the key bytes, a magic value
 * chosen from the descriptor's algorithm tag, and the key size in bytes. Both fields are fixed at
 * construction and used by all four methods.
 */
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;
using System;
using System.Security.Cryptography;

internal class AsymmetricKeyConverter : IKeyCodec, IPrivateKeyCodec, IPublicKeyCodec
{
    private readonly CngKeyDescriptor keyDescriptor;
    private readonly KeySize keyLength;

    public AsymmetricKeyConverter(CngKeyDescriptor complexName, KeySize keySize)
    {
        if (complexName == null)
            throw new ArgumentNullException(nameof(complexName));
        if (keySize == null)
            throw new ArgumentNullException(nameof(keySize));

        keyLength = keySize;
        keyDescriptor = complexName;
    }

    public PrivateKeyInfo DecodePrivateKey(byte[] keyBlob)
    {
        if (keyBlob == null)
            throw new ArgumentNullException(nameof(keyBlob));

        var keyData = AlgorithmTagMapper.ExtractPrivateKey(keyBlob);

        var algorithm = keyDescriptor.AsymmetricAlgorithm;
        var identifier = AlgorithmIdentifiers.GetAlgorithmIdentifier(keyDescriptor.Name);
        // Only ECDH and ECDsa descriptors are accepted here, and their raw private bytes are
        // re-encoded by EcKeyEncoder for the named curve. Any other algorithm throws, even though
        // the blob has already been parsed.
        switch (algorithm)
        {
            case AsymmetricKeyAlgorithmId.ECDH:
            case AsymmetricKeyAlgorithmId.ECDsa:
                keyData = EcKeyEncoder.EncodePrivateKey(keyData, keyDescriptor.Name);
                break;
            default:
                throw new CryptographicException("Unexpected key type.");
        }

        return new PrivateKeyInfo(identifier, keyData, algorithm);
    }

    public byte[] EncodePrivateKey(PrivateKeyInfo privateKeyInfo)
    {
        if (privateKeyInfo == null)
            throw new ArgumentNullException(nameof(privateKeyInfo));

        var magic = AlgorithmTagMapper.GetPrivateMagic(keyDescriptor.AlgorithmTag);
        var blob = AlgorithmTagMapper.BuildPrivateBlob(privateKeyInfo.GetPrivateKeyBytes(), magic, keyLength.SizeInBytes);

        return blob;
    }

    public PublicKeyInfo DecodePublicKey(byte[] keyBlob)
    {
        if (keyBlob == null)
            throw new ArgumentNullException(nameof(keyBlob));

        // Unlike private decoding, no algorithm check is made here; the extracted bytes are
        // wrapped as they are.
        var keyData = AlgorithmTagMapper.ExtractPublicKey(keyBlob);
        var identifier = AlgorithmIdentifiers.GetAlgorithmIdentifier(keyDescriptor.Name);

        return new PublicKeyInfo(identifier, keyData);
    }

    public byte[] EncodePublicKey(PublicKeyInfo publicKeyInfo)
    {
        if (publicKeyInfo == null)
            throw new ArgumentNullException(nameof(publicKeyInfo));

        var magic = AlgorithmTagMapper.GetPublicMagic(keyDescriptor.AlgorithmTag);
        var blob = AlgorithmTagMapper.BuildPublicBlob(publicKeyInfo.ToBytes(), magic, keyLength.SizeInBytes);

        return blob;
    }
}
