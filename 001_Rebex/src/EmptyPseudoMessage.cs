/*
 * A placeholder message with the internal type Internal3. Its body length is the number of bytes
 * still needed for a full message. It can't be processed, because ProcessIn always throws
 * InvalidOperationException.
 */
using System;

internal class EmptyPseudoMessage : HandshakeMessage
{
    /// <summary>
    /// A shared instance with zero required bytes. Disposing it would make its members throw for
    /// every user of the shared instance.
    /// </summary>
    public static EmptyPseudoMessage Empty = new EmptyPseudoMessage();

    private readonly int requiredBytes;

    public EmptyPseudoMessage()
        : this(0)
    {
    }

    public EmptyPseudoMessage(int requiredBytesForFullMessage)
    {
        if (requiredBytesForFullMessage >= 0)
        {
            this.requiredBytes = requiredBytesForFullMessage;
        }
        else
        {
            throw new ArgumentOutOfRangeException("requiredBytesForFullMessage");
        }
    }

    public int RequiredBytes
    {
        get
        {
            ThrowIfDisposed();
            return requiredBytes;
        }
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "EmptyPseudoMessage";
    }

    /// <summary>
    /// The built header's Length therefore reports the missing byte count; for example, new
    /// EmptyPseudoMessage(120) gives 120.
    /// </summary>
    protected override int GetBodyLength()
    {
        return RequiredBytes;
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.Internal3;
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        throw new InvalidOperationException();
    }
}
