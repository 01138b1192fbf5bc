/*
 * Carries the extension list of a TLS 1.3 EncryptedExtensions message. Each member checks for
 * disposal before returning data, and extension queries are answered by extensionCollection. The
 * body length computed from the extensions sets the header that HandshakeMessage creates on
 * demand.
 */
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal partial class EncryptedExtensionsMessage : HandshakeMessage, IExtensionCollection
{
    public const string EncryptedExtensionsName = "EncryptedExtensions";

    [ReadOnlyField]
    private ByteSegment<Extension> extensions;

    private IExtensionCollection extensionCollection;

    public EncryptedExtensionsMessage(ByteSegment<Extension> extensions)
        : this(null, extensions)
    {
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
    /// Lookup, length and presence checks all forward to extensionCollection, not to the raw
    /// Extensions segment.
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

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "EncryptedExtensions";
    }

    public override string ToString()
    {
        ThrowIfDisposed();
        return TlsMessageWriter.WriteEncryptedExtensions(this, new DumpWriter()).ToString();
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }

    protected override int GetBodyLength()
    {
        // The body is just the 2-byte extensions length followed by the extensions, so 40
        // extension bytes give a body of 42.
        return 2 + GetExtensionsLength();
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.EncryptedExtensions;
    }
}
