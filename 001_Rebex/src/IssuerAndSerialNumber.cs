/*
 * Holds an issuer name and a serial number as an ASN.1 sequence node. It is built from values, or
 * filled during decoding, where GetSubnode creates each child and Finish checks that both exist.
 * Encode writes the issuer first and the serial number second.
 */
using System.Security.Cryptography;

using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Asn1;

internal class IssuerAndSerialNumber : IAsn1Node
{
    private CertificationRequestInfoWithSubject issuer;
    private SerialNumberNode serialNumber;

    public IssuerAndSerialNumber()
    {
    }

    /// <summary>
    /// Wraps the name in a CertificationRequestInfoWithSubject, so IssuerName reads it back through
    /// Subject.
    /// </summary>
    public IssuerAndSerialNumber(DistinguishedName issuerName, byte[] serialNumber)
    {
        this.issuer = new CertificationRequestInfoWithSubject(issuerName);
        this.serialNumber = new SerialNumberNode(serialNumber);
    }

    public DistinguishedName IssuerName
    {
        // After the parameterless constructor, this throws NullReferenceException until GetSubnode
        // has created the issuer, and SerialNumber behaves the same way.
        get { return this.issuer.Subject; }
    }

    public byte[] SerialNumber
    {
        get { return this.serialNumber.Value; }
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
            // Each call creates a fresh child, so a repeated tag replaces the earlier child. Any
            // tag other than 0 or 1 gets null.
            case 0:
                this.issuer = new CertificationRequestInfoWithSubject();
                return this.issuer;
            case 1:
                this.serialNumber = new SerialNumberNode();
                return this.serialNumber;
            default:
                return null;
        }
    }

    void IAsn1Node.Set(byte[] buffer, int offset, int length)
    {
    }

    void IAsn1Node.Finish()
    {
        // Rejects a decoded sequence in which either child never appeared.
        if (this.issuer == null)
            throw new CryptographicException("Subject identifier does not contain an issuer.");

        if (this.serialNumber == null)
            throw new CryptographicException("Subject identifier does not contain a serial number.");
    }

    void IAsn1Node.Encode(Asn1Writer writer)
    {
        writer.Write(Asn1Type.Sequence, new IAsn1Node[] { this.issuer, this.serialNumber });
    }
}
