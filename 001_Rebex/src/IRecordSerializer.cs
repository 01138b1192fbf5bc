/// <summary>
/// Writes data as a record of a given ContentType2, with an optional MAC stream and a Context; one
/// overload also takes an explicit ProtocolVersion.
/// </summary>
internal interface IRecordSerializer
{
	Tls13Result<WrittenRecord> WriteRecord(ByteSegment<byte> data, ContentType2 contentType, Maybe<IMacStream> mac, Context context);

	Tls13Result<WrittenRecord> WriteRecord(ByteSegment<byte> data, ContentType2 contentType, ProtocolVersion version, Maybe<IMacStream> mac, Context context);
}
