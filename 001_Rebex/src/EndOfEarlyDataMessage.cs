internal partial class EndOfEarlyDataMessage : HandshakeMessage
{
    /// <summary>
    /// Passes null for the header.
    /// </summary>
    public EndOfEarlyDataMessage()
        : this(null)
    {
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "EndOfEarlyData";
    }

    /// <summary>
    /// The message has no content, so a header built from it reports a length of 0.
    /// </summary>
    protected override int GetBodyLength()
    {
        return 0;
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.EndOfEarlyData;
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }
}
