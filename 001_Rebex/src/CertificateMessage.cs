/*
 * Holds a TLS 1.3 Certificate handshake message, made of a request context and a list of
 * certificate entries, which can be read only until the message is disposed. The body length is
 * computed from these fields and sizes the handshake header that HandshakeMessage builds on
 * demand. ProcessIn hands the message to the message tree's overload for this type.
 */
using Rebex.Utils;

internal partial class CertificateMessage : HandshakeMessage
{
    public const string CertificateName = "Certificate";

    [ReadOnlyField]
    private ByteSegment<byte> requestContext;

    [ReadOnlyField]
    private ByteSegment<CertificateEntry> certificateEntries;

    /// <summary>
    /// Passes null for the header.
    /// </summary>
    public CertificateMessage(ByteSegment<byte> requestContext, ByteSegment<CertificateEntry> certificateEntries)
        : this(null, requestContext, certificateEntries)
    {
    }

    public ByteSegment<byte> RequestContext
    {
        get
        {
            ThrowIfDisposed();
            return requestContext;
        }
    }

    public ByteSegment<CertificateEntry> CertificateEntries
    {
        get
        {
            ThrowIfDisposed();
            return certificateEntries;
        }
    }

    protected override int GetBodyLength()
    {
        // The body is a 1-byte context length, the context, a 3-byte list length and then the
        // entries. For example, an empty context and 1000 entry bytes give 1 + 0 + 3 + 1000 =
        // 1004.
        int contextLengthSize = 1;
        ByteSegment<byte> context = RequestContext;
        return (contextLengthSize + context.Count + 3) + CertificateEntryExtensions.TotalEntryLength(CertificateEntries);
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.Certificate;
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "Certificate";
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }

    public override string ToString()
    {
        return TlsMessageWriter.WriteCertificate(this, new DumpWriter()).ToString();
    }
}
