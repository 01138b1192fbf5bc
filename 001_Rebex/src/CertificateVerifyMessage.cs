/*
 * Models a TLS 1.3 CertificateVerify message, made of a signature scheme and the signature bytes.
 * The body length computed from them drives the header built on demand, and ProcessIn forwards the
 * message to the message tree.
 */
using Rebex.Utils;

internal partial class CertificateVerifyMessage : HandshakeMessage
{
    public const string CertificateVerifyName = "CertificateVerify";

    private readonly SignatureScheme algorithm;

    [ReadOnlyField]
    private ByteSegment<byte> signature;

    public CertificateVerifyMessage(SignatureScheme algorithm, ByteSegment<byte> signature)
        : this(null, algorithm, signature)
    {
    }

    public SignatureScheme Algorithm
    {
        get
        {
            ThrowIfDisposed();
            return algorithm;
        }
    }

    public ByteSegment<byte> Signature
    {
        get
        {
            ThrowIfDisposed();
            return signature;
        }
    }

    public override string GetMessageName()
    {
        return "CertificateVerify";
    }

    public override string ToString()
    {
        return TlsMessageWriter.WriteCertificateVerify(this, new DumpWriter()).ToString();
    }

    protected override int GetBodyLength()
    {
        // The fixed 4 bytes are the 2-byte signature scheme and the 2-byte signature length. A
        // 256-byte signature gives 4 + 256 = 260.
        int fixedLength = 4;
        ByteSegment<byte> signatureBytes = Signature;
        return fixedLength + signatureBytes.Count;
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.CertificateVerify;
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }
}
