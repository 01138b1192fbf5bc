/*
 * Provides the framing shared by all handshake body parsers; each subclass supplies only
 * ParseBody. ReadMessageResult reads the four-byte header (a type byte and a 24-bit body length),
 * then rewinds so the returned bytes still start at the header. ParseFullMessage checks that the
 * whole body is present and parses it through a reader limited to that body. It stores the raw
 * header and body bytes on the message and returns the bytes that follow. ReadExtensions is shared
 * by subclasses and enforces ExtensionRules unless the message is a HelloRetryRequest.
 */
using System;
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal abstract class MessageDeserializer<T> : ContentTypeHandler
    where T : HandshakeMessage
{
    const string InvalidExtensionsLength = "Deserializer - invalid length of the extensions.";
    /// <summary>
    /// The {0} placeholder receives the offending extension type.
    /// </summary>
    public const string UnexpectedExtensionMessage = "Deserializer - unexpected extension in message. {0}";

    /// <summary>
    /// Set once in the constructor and never null, because a null argument is rejected there.
    /// </summary>
    private readonly ExtensionRules extensionRules;

    protected MessageDeserializer(ExtensionRules extensionMessagesRules)
    {
        if (extensionMessagesRules == null)
            throw new ArgumentNullException("extensionMessagesRules");

        extensionRules = extensionMessagesRules;
    }

    public ExtensionRules ExtensionRules => extensionRules;

    protected abstract T ParseBody(IBinaryReader reader, HandshakeHeader header);

    /// <summary>
    /// Parses with the untyped Deserialize and then casts the message; the cast throws if the
    /// parsed message is not an L.
    /// </summary>
    public DeserializationResult<L> Deserialize<L>(ByteSegment<byte> data)
        where L : HandshakeMessage
    {
        var tmp = Deserialize(data);
        return new DeserializationResult<L>(MaybeExtensions.Map<HandshakeMessage, L>(tmp.TypedMessage, CastMessage<L>), tmp.Body);
    }

    /// <summary>
    /// With fewer than four bytes there is no header, and the result holds all input as Body and no
    /// message. Otherwise the body is parsed against the header just read.
    /// </summary>
    public virtual DeserializationResult<HandshakeMessage> Deserialize(ByteSegment<byte> data)
    {
        IBinaryReader reader = new ByteWriter(data);
        var result = ReadMessageResult(reader);
        return result.Message.Match(header => DeserializeFromReader(reader, header), () => EmptyResult(result));
    }

    /// <summary>
    /// The body is still sliced from four bytes in, so data must begin with the four header bytes
    /// even though the header is supplied by the caller.
    /// </summary>
    public virtual DeserializationResult<HandshakeMessage> DeserializeWithHeader(ByteSegment<byte> data, HandshakeHeader header)
    {
        if (header == null)
            throw new ArgumentNullException("header");

        IBinaryReader packetStream = new ByteWriter(data);
        return DeserializeFromReader(packetStream, header);
    }

    public virtual DeserializationResult<HandshakeMessage> DeserializeFromReader(IBinaryReader reader, HandshakeHeader header)
    {
        if (reader == null)
            throw new ArgumentNullException("rawData");

        return ParseFullMessage(reader, header);
    }

    /// <summary>
    /// Same as the untyped overload, then casts to L; the cast throws if the message type differs.
    /// </summary>
    public DeserializationResult<L> DeserializeFromReader<L>(IBinaryReader reader, HandshakeHeader header) where L : HandshakeMessage
    {
        var process = DeserializeFromReader(reader, header);
        return new DeserializationResult<L>(MaybeExtensions.Map<HandshakeMessage, L>(process.TypedMessage, CastReaderMessage<L>), process.Body);
    }

    /// <summary>
    /// Reads only the header and does not parse the body; the remainder still starts at the header.
    /// </summary>
    public virtual DeserializationResult<HandshakeMessage> ParseMessage(ByteSegment<byte> data)
    {
        var packetStream = new ByteWriter(data);

        return ReadMessageResult(packetStream);
    }

    public virtual DeserializationResult<HandshakeMessage> ParseMessageFromReader(IBinaryReader reader)
    {
        return ReadMessageResult(reader);
    }

    /// <summary>
    /// Parses only the body, with no length or framing checks. DispatchingDeserializer calls this
    /// method on the handler registered for a message type.
    /// </summary>
    public virtual HandshakeMessage ReadMessage(IBinaryReader reader, HandshakeHeader header)
    {
        if (reader == null)
            throw new ArgumentNullException("rawData");
        if (header == null)
            throw new ArgumentNullException("header");
        return ParseBody(reader, header);
    }

    protected virtual DeserializationResult<HandshakeMessage> ReadMessageResult(IBinaryReader reader)
    {
        // A header needs four bytes: one for the type and three for the length.
        if (reader.Available >= 4)
        {
            var type = (ContentType)reader.ReadByte();

            var uint24 = ReaderExtensions.ReadUInt24(reader);
            var header = new HandshakeHeader(type, uint24);
            // Rewinding four bytes makes the remainder begin at the header, which is the layout
            // ParseFullMessage expects.
            reader.Offset -= 4;

            var remainder = ReaderExtensions.ReadRemaining(reader);
            return new DeserializationResult<HandshakeMessage>((Maybe<HandshakeHeader>)header, remainder);
        }

        var rest = ReaderExtensions.ReadRemaining(reader);
        return new DeserializationResult<HandshakeMessage>(Maybe<HandshakeHeader>.None, rest);
    }

    protected virtual ByteSegment<Extension> ReadExtensions(IBinaryReader reader, HandshakeHeader header)
    {
        // A body that ends before any extension block yields an empty list rather than an error.
        if (ReaderExtensions.IsAtEnd(reader))
            return ByteSegment<Extension>.Empty;

        ushort length = reader.ReadUInt16();
        // The declared block length must fit in the bytes still unread.
        if (length > reader.Available)
            throw new DecodeErrorException(InvalidExtensionsLength);

        var read = 0;
        var extensions = new List<Extension>();
        while (read < length)
        {
            // Each extension needs at least four bytes, two for the type and two for the length,
            // before its data.
            read += 4;
            if (read > length)
                throw new DecodeErrorException(InvalidExtensionsLength);                                 // The extension length doesn't match with the length of the extension(s)

            var extensionType = (ExtensionType)reader.ReadUInt16();                                                       // Type of the extension
            // HelloRetryRequest has no entry in the rule table, so checking it would reject every
            // named extension; the check is skipped for that type.
            if (header.MessageType != ContentType.HelloRetryRequest)
            {
                if (!ExtensionRules.IsAllowedFor(header, extensionType))
                    throw new IllegalParameterException(string.Format(UnexpectedExtensionMessage, extensionType));      // The message contains unsupported extension.
            }

            ushort extensionLength = reader.ReadUInt16();
            read += extensionLength;
            if (read > length)
                throw new DecodeErrorException(InvalidExtensionsLength);

            // Steps back so that the extension data handed to Extension.Create includes its own
            // two-byte length. For example, extensionLength 5 gives 7 bytes.
            reader.Offset -= 2;
            var extensionData = ReaderExtensions.ReadBytesOrEmpty(reader, 2 + extensionLength);

            var extension = Extension.Create(extensionType, extensionData, header.MessageType);
            extensions.Add(extension);
        }

        return (ByteSegment<Extension>)extensions.ToArray();
    }

    /// <summary>
    /// Drops the header-only state and keeps the unconsumed bytes, so the result carries neither
    /// header nor message.
    /// </summary>
    static DeserializationResult<HandshakeMessage> EmptyResult(DeserializationResult<HandshakeMessage> parserResult)
    {
        return new DeserializationResult<HandshakeMessage>(Maybe<HandshakeMessage>.None, parserResult.Body);
    }

    DeserializationResult<HandshakeMessage> ParseFullMessage(IBinaryReader reader, HandshakeHeader header)
    {
        var start = reader.Offset;

        var bodyOffset = reader.Offset + 4;
        var available = reader.Available - bodyOffset;
        // A body shorter than header.Length is incomplete; parsing is deferred unless the header
        // requires alignment with a key change.
        if (available < (int)header.Length)
        {
            if (header.MustAlignWithKeyChange)
            {
                throw new Tls13Exception2("Handshake messages MUST NOT span key changes.", (Maybe<TlsAlert>)new TlsAlert(StatusCode2.Fatal, MessageKind.UnexpectedMessage));
            }

            // Returns the header with no typed message and all bytes from the header onward as
            // Body.
            return new DeserializationResult<HandshakeMessage>((Maybe<HandshakeHeader>)header, ReaderExtensions.ReadRemaining(reader));
        }

        var remaining = ReaderExtensions.ReadRemaining(reader);
        // The body is taken after the four header bytes, and ParseBody reads from a reader limited
        // to it, so it cannot read past header.Length.
        var bodyData = remaining.Slice(4, (int)header.Length);
        IBinaryReader bodyReader = new ByteWriter(bodyData);

        var message = ParseBody(bodyReader, header);
        // Header plus body; for example, a body length of 32 gives 36.
        var messageLength = (int)header.Length + 4;

        var segment = reader.ReadSegment();
        var raw = segment.Slice(start, messageLength);
        // Copies the raw header and body bytes from the start offset onto the message.
        message.Body = (ByteSegment<byte>)raw.ToArray();

        var parsed = (Maybe<HandshakeMessage>)(HandshakeMessage)message;

        var rest = ReaderExtensions.ReadRemaining(reader);
        // Skips this message's bytes so that Body holds only what follows it. For example, 40
        // remaining bytes and a 36-byte message leave 4.
        return new DeserializationResult<HandshakeMessage>(parsed, rest.Slice(messageLength));
    }

    private static L CastMessage<L>(HandshakeMessage message) where L : HandshakeMessage
    {
        return (L)message;
    }

    private static L CastReaderMessage<L>(HandshakeMessage message) where L : HandshakeMessage
    {
        return (L)message;
    }
}
