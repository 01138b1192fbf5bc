/*
 * Base class for all handshake messages. Subclasses supply the name, the type, the body length,
 * and a ProcessIn that dispatches to the matching IMessageTree overload. Unless a header is passed
 * in, it is created lazily from the type and body length. Setting Body also records the first four
 * body bytes as the header's raw bytes. Every public member checks for disposal first, and Dispose
 * runs the subclass cleanup before the object is marked disposed.
 */
using System;

internal abstract class HandshakeMessage : IDisposable
{
    private bool isDisposed;

    private HandshakeHeader header;

    private ByteSegment<byte> body;

    public abstract string GetMessageName();
    protected abstract int GetBodyLength();
    protected abstract ContentType GetMessageType();
    protected abstract Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree);

    protected HandshakeMessage(HandshakeHeader header)
    {
        this.header = header;
        isDisposed = false;
    }

    protected HandshakeMessage()
        : this(null)
    {
    }

    public HandshakeHeader Header
    {
        get
        {
            ThrowIfDisposed();

            // The header is built once and cached, so later field changes don't alter its stored
            // Length. Subclasses must have their fields set before Header is first read.
            if (header == null)
            {
                header = CreateHeader();
            }

            return header;
        }
    }

    public virtual ByteSegment<byte> Body
    {
        get
        {
            ThrowIfDisposed();
            return body;
        }

        // Body is expected to begin with the 4-byte header. Setting it also forces Header to
        // exist, which calls GetBodyLength.
        set
        {
            ThrowIfDisposed();
            body = value;
            UpdateHeaderBytes();
        }
    }

    public virtual ByteSegment<byte> Encoded
    {
        get
        {
            ThrowIfDisposed();
            return Body;
        }
    }

    public virtual bool IsSynthetic
    {
        get
        {
            ThrowIfDisposed();
            return false;
        }
    }

    /// <summary>
    /// Marking the object disposed only after Dispose(true) lets overrides still use members that
    /// call ThrowIfDisposed.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        isDisposed = true;
    }

    public virtual Tls13Result<StateTransition> Process(IMessageTree connectionState)
    {
        ThrowIfDisposed();

        if (connectionState == null)
        {
            throw new ArgumentNullException("connectionState");
        }

        // Each subclass's ProcessIn calls the IMessageTree overload for its own type, so the tree
        // picks the handler by message type.
        return ProcessIn(connectionState);
    }

    public override string ToString()
    {
        ThrowIfDisposed();
        return this.GetMessageName();
    }

    protected virtual HandshakeHeader CreateHeader()
    {
        ThrowIfDisposed();
        return new HandshakeHeader(GetMessageType(), (UInt24)GetBodyLength());
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    protected virtual void ThrowIfDisposed()
    {
        if (isDisposed)
        {
            TlsThrowHelper.ThrowDisposed(GetType());
        }
    }

    private void UpdateHeaderBytes()
    {
        HandshakeHeader messageHeader = Header;

        ByteSegment<byte> headerBytes;

        // An empty body clears the raw header bytes; otherwise bytes 0 to 3 of the body become the
        // header bytes.
        if (body.IsEmpty)
        {
            headerBytes = ByteSegment<byte>.Empty;
        }
        else
        {
            headerBytes = body.Slice(0, HandshakeHeader.HeaderLength);
        }

        messageHeader.HeaderBytes = headerBytes;
    }
}
