/*
 * Routes a handshake body to the handler registered for the header's message type. A missing or
 * null handler ends parsing with a fatal UnexpectedMessage alert.
 */
using System.Collections.Concurrent;

internal partial class DispatchingDeserializer : MessageDeserializer<HandshakeMessage>
{
    private readonly ConcurrentDictionary<ContentType, ContentTypeHandler> handlers;

    protected override HandshakeMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        ContentTypeHandler messageParser;
        if (!handlers.TryGetValue(header.MessageType, out messageParser) || messageParser == null)
            throw new Tls13Exception2("Deserializer - unexpected handshake message type.", (Maybe<TlsAlert>)new TlsAlert(StatusCode2.Fatal, MessageKind.UnexpectedMessage));
        // The handler parses only the body; framing has already been handled by the caller.
        return messageParser.ReadMessage(reader, header);
    }
}
