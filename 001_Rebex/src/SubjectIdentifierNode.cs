/*
 * Reads an ASN.1 choice of subject identifier. Accept picks an inner node from its tag, and every
 * later IAsn1Node call is forwarded to that node. Issuer-and-serial is used untagged, while the
 * key identifier and originator key are wrapped in tags 0 and 1. ToSubjectIdentifier builds the
 * result from whichever alternative was created.
 */
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class SubjectIdentifierNode : IAsn1Node
{
    IssuerAndSerialNumber issuerSerial;
    KeyIdentifierNode keyIdentifier;
    OriginatorPublicKey originPublicKey;
    IAsn1Node originalNode;

    public SubjectIdentifier ToSubjectIdentifier()
    {
        // Returns null before Accept has run, or when the tag matched no alternative.
        if (this.issuerSerial != null)
            return new SubjectIdentifier(this.issuerSerial);
        else if (this.keyIdentifier != null)
            return new SubjectIdentifier(this.keyIdentifier);
        else if (this.originPublicKey != null)
            return new SubjectIdentifier(this.originPublicKey);
        else
            return null;
    }

    public SubjectIdentifierNode()
    {
    }

    // IAsn1Node members
    void IAsn1Node.Accept(Asn1Type objectType, bool isOptional, int tag)
    {
        Asn1Codec.CheckType(Asn1Type.Choice, objectType, isOptional);

        // For example, tag 0x10001 creates an OriginatorPublicKey wrapped as a tag 1 Sequence.
        // Unknown tags fall back to NullNode.Instance.
        switch (tag)
        {
            case 0:
                this.issuerSerial = new IssuerAndSerialNumber();
                this.originalNode = this.issuerSerial;
                break;
            case 0x10000:
                this.keyIdentifier = new KeyIdentifierNode();
                this.originalNode = new TaggedAsn1Node(
                    this.keyIdentifier, 0, Asn1Type.OctetString);
                break;
            case 0x10001:
                this.originPublicKey = new OriginatorPublicKey();
                this.originalNode = new TaggedAsn1Node(
                    this.originPublicKey, 1, Asn1Type.Sequence);
                break;
            default:
                this.originalNode = NullNode.Instance;
                break;
        }

        // The chosen node receives the same type, optional flag and tag that this choice received.
        this.originalNode.Accept(objectType, isOptional, tag);
    }

    IAsn1Node IAsn1Node.GetSubnode(Asn1Type objectType, bool isOptional, int tag)
    {
        // originalNode is null only before Accept, so before then this call, Set and Finish do
        // nothing.
        if (this.originalNode != null)
            return this.originalNode.GetSubnode(objectType, isOptional, tag);

        return null;
    }

    void IAsn1Node.Set(byte[] buffer, int offset, int length)
    {
        if (this.originalNode != null)
        {
            this.originalNode.Set(buffer, offset, length);
        }
    }

    void IAsn1Node.Finish()
    {
        if (this.originalNode != null)
        {
            this.originalNode.Finish();
        }
    }

    void IAsn1Node.Encode(Asn1Writer writer)
    {
        // Accept must run first, because before that originalNode is null and this call throws
        // NullReferenceException.
        this.originalNode.Encode(writer);
    }
}
