/// <summary>
/// Turns raw bytes or an IBinaryReader into handshake messages and wraps each outcome in a
/// DeserializationResult. The Parse and ParseMessage overloads take only bytes or a reader.
/// ParseBody and ReadMessage also take a HandshakeHeader that has already been read. The generic
/// overloads narrow the result to a chosen HandshakeMessage subtype, and ReadMessage returns the
/// message without a wrapper.
/// </summary>
internal interface ContentTypeHandler
{
	DeserializationResult<TMessage> Deserialize<TMessage>(ByteSegment<byte> data) where TMessage : HandshakeMessage;

	DeserializationResult<HandshakeMessage> Deserialize(ByteSegment<byte> data);

	DeserializationResult<HandshakeMessage> DeserializeWithHeader(ByteSegment<byte> data, HandshakeHeader header);

	DeserializationResult<HandshakeMessage> DeserializeFromReader(IBinaryReader reader, HandshakeHeader header);

	DeserializationResult<TMessage> DeserializeFromReader<TMessage>(IBinaryReader reader, HandshakeHeader header) where TMessage : HandshakeMessage;

	DeserializationResult<HandshakeMessage> ParseMessage(ByteSegment<byte> data);

	DeserializationResult<HandshakeMessage> ParseMessageFromReader(IBinaryReader reader);

	HandshakeMessage ReadMessage(IBinaryReader reader, HandshakeHeader header);
}
