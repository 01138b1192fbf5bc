internal partial class KeyUpdateMessage : HandshakeMessage
{
    public const string KeyUpdateName = "KeyUpdate";

    /// <summary>
    /// This request value is the entire message body.
    /// </summary>
    private readonly KeyUpdateRequest updateRequest;

    /// <summary>
    /// Passes null for the header.
    /// </summary>
    public KeyUpdateMessage(KeyUpdateRequest updateRequest)
        : this(null, updateRequest)
    {
    }

    public KeyUpdateRequest UpdateRequest
    {
        get
        {
            ThrowIfDisposed();
            return updateRequest;
        }
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "KeyUpdate";
    }

    public override string ToString()
    {
        ThrowIfDisposed();
        return TlsMessageWriter.WriteKeyUpdate(this, new DumpWriter()).ToString();
    }

    /// <summary>
    /// The body is the single request byte, so the header length is always 1.
    /// </summary>
    protected override int GetBodyLength()
    {
        return 1;
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.KeyUpdate;
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }
}
