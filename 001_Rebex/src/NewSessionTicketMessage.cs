/*
 * Represents a TLS 1.3 NewSessionTicket message: the ticket lifetime, the age-add value, a nonce,
 * the ticket bytes and extensions. ToTicketData bundles the ticket values into a separate
 * NewSessionTicket object. Extension queries go through extensionCollection, and the body length
 * computed from all fields sizes the header built on demand.
 */
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal partial class NewSessionTicketMessage : HandshakeMessage, IExtensionCollection
{
    public const string NewSessionTicketName = "NewSessionTicket";

    private readonly uint lifetime;

    private readonly uint ageAdd;

    [ReadOnlyField]
    private ByteSegment<byte> nonce;

    [ReadOnlyField]
    private ByteSegment<byte> ticket;

    [ReadOnlyField]
    private ByteSegment<Extension> extensions;

    private IExtensionCollection extensionCollection;

    public NewSessionTicketMessage(uint lifetime, uint ageAdd, ByteSegment<byte> nonce, ByteSegment<byte> ticket, ByteSegment<Extension> extensions)
        : this(null, lifetime, ageAdd, nonce, ticket, extensions)
    {
    }

    public uint Lifetime
    {
        get
        {
            ThrowIfDisposed();
            return lifetime;
        }
    }

    public uint AgeAdd
    {
        get
        {
            ThrowIfDisposed();
            return ageAdd;
        }
    }

    public ByteSegment<byte> Nonce
    {
        get
        {
            ThrowIfDisposed();
            return nonce;
        }
    }

    public ByteSegment<byte> Ticket
    {
        get
        {
            ThrowIfDisposed();
            return ticket;
        }
    }

    /// <summary>
    /// Extensions are not carried over; only the lifetime, age-add, nonce and ticket go into the
    /// result.
    /// </summary>
    public NewSessionTicket ToTicketData()
    {
        ThrowIfDisposed();
        return new NewSessionTicket(Lifetime, AgeAdd, Nonce, Ticket);
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "NewSessionTicket";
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
    /// Extension queries forward to extensionCollection after the disposal check.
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

    public override string ToString()
    {
        ThrowIfDisposed();
        return TlsMessageWriter.WriteNewSessionTicket(this, new DumpWriter()).ToString();
    }

    protected override int GetBodyLength()
    {
        // The fixed 9 bytes are 4 bytes of lifetime, 4 bytes of age-add and 1 byte of nonce
        // length. Then come 2 bytes of ticket length and 2 bytes of extensions length. An 8-byte
        // nonce, a 100-byte ticket and 8 extension bytes give 9 + 8 + 2 = 19, then 19 + 100 + 2 +
        // 8 = 129.
        int fixedLength = 9;
        ByteSegment<byte> nonceBytes = Nonce;
        int afterNonce = (fixedLength + nonceBytes.Count + 2);
        ByteSegment<byte> ticketBytes = Ticket;
        return (afterNonce + ticketBytes.Count + 2 + GetExtensionsLength());
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.NewSessionTicket;
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }
}
