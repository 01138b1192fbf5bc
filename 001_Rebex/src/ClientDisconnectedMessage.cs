/// <summary>
/// A synthetic message with an empty body and the internal type Internal2. It passes a client
/// disconnection through the message tree through the same ProcessMessage dispatch that real
/// handshake messages use.
/// </summary>
internal class ClientDisconnectedMessage : HandshakeMessage
{
    public override bool IsSynthetic
    {
        get
        {
            ThrowIfDisposed();
            return true;
        }
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "ClientDisconnected";
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }

    protected override int GetBodyLength()
    {
        return 0;
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.Internal2;
    }
}
