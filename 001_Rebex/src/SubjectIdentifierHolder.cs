/*
 * Pairs a subject identifier value with the tagged ASN.1 node used to carry it. That node is
 * either an issuer-and-serial sequence under tag 0 or a key identifier octet string under tag 2.
 * GetNode hands out that node, and GetSubjectIdentifier turns whichever value is set into a
 * SubjectIdentifier.
 */
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class SubjectIdentifierHolder
{
    IssuerAndSerialNumber subIdentify;
    KeyIdentifierNode subIdentifyOctets;
    IAsn1Node IAsn1Shortcut;

    public SubjectIdentifierHolder(IssuerAndSerialNumber value)
    {
        this.subIdentify = value;
        this.IAsn1Shortcut = new TaggedAsn1Node(this.subIdentify, 0, Asn1Type.Sequence);
    }

    public SubjectIdentifierHolder(KeyIdentifierNode value)
    {
        this.subIdentifyOctets = value;
        this.IAsn1Shortcut = new TaggedAsn1Node(this.subIdentifyOctets, 2, Asn1Type.OctetString);
    }

    public SubjectIdentifier GetSubjectIdentifier()
    {
        // Issuer-and-serial wins when it is set. A holder built from an unmatched int selector has
        // neither value and returns null.
        if (this.subIdentify != null)
            return new SubjectIdentifier(this.subIdentify);
        else if (this.subIdentifyOctets != null)
            return new SubjectIdentifier(this.subIdentifyOctets);
        return null;
    }

    /// <summary>
    /// The selector 0x10000 creates an empty issuer-and-serial node and 0x10002 an empty key
    /// identifier node, each wrapped as in the value constructors. Any other value gives
    /// NullNode.Instance.
    /// </summary>
    public SubjectIdentifierHolder(int isIssuerAndSerial)
    {
        switch (isIssuerAndSerial)
        {
            case 0x10000:
                {
                    this.subIdentify = new IssuerAndSerialNumber();

                    this.IAsn1Shortcut =
                        new TaggedAsn1Node(
                            this.subIdentify, 0, Asn1Type.Sequence);
                }
                break;
            case 0x10002:
                {
                    this.subIdentifyOctets = new KeyIdentifierNode();

                    this.IAsn1Shortcut = new TaggedAsn1Node(
                        this.subIdentifyOctets, 2, Asn1Type.OctetString);
                }
                break;
            default:
                this.IAsn1Shortcut = NullNode.Instance;
                break;
        }
    }

    // Shortcut for structure
    public IAsn1Node GetNode()
    {
        return this.IAsn1Shortcut;
    }
}
