/*
 * Represents a TLS 1.3 CertificateRequest handshake message, which carries a request context and
 * an extension list. Extension queries go through extensionCollection after a disposal check,
 * while the raw segments stay available through the properties. GetBodyLength sizes the encoded
 * body for the header built on demand. ProcessIn passes the message to the tree's
 * CertificateRequest overload.
 */
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal partial class CertificateRequestMessage : HandshakeMessage, IExtensionCollection
{
    public const string CertificateRequestName = "CertificateRequest";

    [ReadOnlyField]
    private ByteSegment<Extension> extensions;

    [ReadOnlyField]
    private ByteSegment<byte> requestContext;

    private IExtensionCollection extensionCollection;

    public CertificateRequestMessage(ByteSegment<byte> requestContext, ByteSegment<Extension> extensions)
        : this(null, requestContext, extensions)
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

    public ByteSegment<Extension> Extensions
    {
        get
        {
            ThrowIfDisposed();
            return extensions;
        }
    }

    /// <summary>
    /// All three extension queries delegate to extensionCollection rather than scanning the
    /// Extensions segment directly.
    /// </summary>
    public IEnumerable<Extension> GetExtensions(ExtensionType extensionType)
    {
        ThrowIfDisposed();
        return extensionCollection.GetExtensions(extensionType);
    }

    public int GetExtensionsLength()
    {
        ThrowIfDisposed();
        return extensionCollection.GetExtensionsLength();
    }

    public bool HasExtension(ExtensionType extensionType)
    {
        ThrowIfDisposed();
        return extensionCollection.HasExtension(extensionType);
    }

    /// <summary>
    /// An empty context yields false. In TLS 1.3 a non-empty context marks a request sent after the
    /// handshake has completed.
    /// </summary>
    public bool HasRequestContext()
    {
        ThrowIfDisposed();
        return !requestContext.IsEmpty;
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "CertificateRequest";
    }

    public override string ToString()
    {
        ThrowIfDisposed();
        return TlsMessageWriter.WriteCertificateRequest(this, new DumpWriter()).ToString();
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }

    protected override int GetBodyLength()
    {
        // The body is one byte of context length, the context, two bytes of extensions length and
        // then the extensions. An empty context with 20 extension bytes gives 1 + 0 + 2 + 20 = 23.
        int contextLengthSize = 1;
        ByteSegment<byte> context = RequestContext;
        return (contextLengthSize + context.Count) + 2 + GetExtensionsLength();
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.CertificateRequest;
    }
}
