/// <summary>
/// Decodes record bytes, with an optional fragment and an optional handshake stream, using a read
/// counter.
/// </summary>
internal interface IDeserializer
{
	Tls13Result<DeserializeRecordResult> Deserialize(ByteSegment<byte> data, Maybe<FragmentInfo> fragment, Maybe<IHandshakeStream> stream, IReadRecordCounter counter);
}
