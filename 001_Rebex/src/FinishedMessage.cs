/*
 * Holds the verify data of a TLS 1.3 Finished message. The body is that data alone, and its size
 * sets the header length. ProcessIn hands the message to the message tree.
 */
using Rebex.Utils;

internal partial class FinishedMessage : HandshakeMessage
{
    public const string FinishedName = "Finished";

    [ReadOnlyField]
    private ByteSegment<byte> verifyData;

    public FinishedMessage(ByteSegment<byte> verifyData)
        : this(null, verifyData)
    {
    }

    public ByteSegment<byte> VerifyData
    {
        get
        {
            ThrowIfDisposed();
            return verifyData;
        }
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "Finished";
    }

    public override string ToString()
    {
        ThrowIfDisposed();
        return TlsMessageWriter.WriteFinished(this, new DumpWriter()).ToString();
    }

    /// <summary>
    /// No length prefix is counted for the verify data, so a 32-byte value gives a body length of
    /// 32.
    /// </summary>
    protected override int GetBodyLength()
    {
        ByteSegment<byte> data = VerifyData;
        return data.Count;
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.Finished;
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }
}
