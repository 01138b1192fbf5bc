/*
 * An ASN.1 sequence node that pairs an algorithm identifier with public key data. No constructor
 * takes values, so it is filled only by decoding: GetSubnode creates the children for tags 0 and
 * 1, and Finish requires both. Encode writes them back in that order.
 */
using System.Security.Cryptography;

using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class OriginatorPublicKey : IAsn1Node
{
    private AlgorithmIdentifier algorithm;
    private PublicKeyNode publicKey;

    public OriginatorPublicKey()
    {
    }

    public AlgorithmIdentifier Algorithm
    {
        get { return this.algorithm; }
    }

    public byte[] PublicKey
    {
        // Throws NullReferenceException until GetSubnode has created the tag 1 child.
        get { return this.publicKey.Data; }
    }

    // IAsn1Node members
    void IAsn1Node.Accept(Asn1Type objectType, bool isOptional, int tag)
    {
        Asn1Codec.CheckType(Asn1Type.Sequence, objectType, isOptional);
    }

    IAsn1Node IAsn1Node.GetSubnode(Asn1Type objectType, bool isOptional, int tag)
    {
        switch (tag)
        {
            // Each call replaces any earlier child with the same tag, and any other tag returns
            // null.
            case 0:
                this.algorithm = new AlgorithmIdentifier();
                return this.algorithm;
            case 1:
                this.publicKey = new PublicKeyNode();
                return this.publicKey;
            default:
                return null;
        }
    }

    /// <summary>
    /// Ignores raw content, because the sequence's values are held only by its two children.
    /// </summary>
    void IAsn1Node.Set(byte[] buffer, int offset, int length)
    {
    }

    void IAsn1Node.Finish()
    {
        if (this.algorithm == null)
            throw new CryptographicException("Originator identifier does not contain an algorithm.");

        if (this.publicKey == null)
            throw new CryptographicException("Originator identifier does not contain a public key.");
    }

    void IAsn1Node.Encode(Asn1Writer writer)
    {
        writer.Write(Asn1Type.Sequence, new IAsn1Node[] { this.algorithm, this.publicKey });
    }
}
