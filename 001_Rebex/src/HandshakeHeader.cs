/*
 * Describes the 4-byte handshake header: the message type and a 3-byte body length, both fixed at
 * construction, plus optional raw header bytes taken from a received body. MustAlignWithKeyChange
 * flags the types after which TLS 1.3 can switch traffic keys. ToString renders a readable dump of
 * the header.
 */
using System;

internal class HandshakeHeader
{
    public const int HeaderLength = 4;

    private ByteSegment<byte> headerBytes;

    private ContentType messageType;

    private UInt24 length;

    public HandshakeHeader(ContentType messageType, UInt24 length)
    {
        // Rejects a type that is not a valid handshake type before any field is set.
        TlsValueHelper.ValidateHandshakeType(messageType);
        this.MessageType = messageType;
        this.Length = length;
    }

    public ContentType MessageType
    {
        get
        {
            return messageType;
        }

        private set
        {
            messageType = value;
        }
    }

    public UInt24 Length
    {
        get
        {
            return length;
        }

        private set
        {
            length = value;
        }
    }

    public ByteSegment<byte> HeaderBytes
    {
        get
        {
            return headerBytes;
        }

        // Accepts either an empty segment or exactly HeaderLength (4) bytes. A 3-byte segment, for
        // example, throws ArgumentException.
        set
        {
            if (!value.IsEmpty && value.Count != HeaderLength)
            {
                throw new ArgumentException("value");
            }

            headerBytes = value;
        }
    }

    public bool MustAlignWithKeyChange
    {
        get
        {
            // Returns true only for the five types listed; every other type returns false.
            switch (MessageType)
            {
                case ContentType.ClientHello:
                case ContentType.ServerHello:
                case ContentType.EndOfEarlyData:
                case ContentType.Finished:
                case ContentType.KeyUpdate:
                    return true;
                default:
                    return false;
            }
        }
    }

    public override string ToString()
    {
        DumpWriter writer = new DumpWriter();
        writer.WriteHeader("Handshake");
        writer.WriteProperty("msg_type", TlsValueHelper.GetHandshakeTypeName(MessageType));
        writer.WriteProperty("length", Length);

        return writer.Finish().ToString();
    }
}
