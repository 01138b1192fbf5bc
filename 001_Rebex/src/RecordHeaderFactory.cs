/// <summary>
/// Builds the 5-byte header used as AEAD additional data: content type byte, version 0x0303, then
/// the length cast to ushort, so only lengths 0 to 65535 keep their value. WriteHeader rewinds the
/// writer to position 0, so a caller can reuse one buffer.
/// </summary>
internal static class RecordHeaderFactory
{
	public static AeadAdditionalData2 CreateHeader(int contentLength,
		ContentType2 outerContentType)
	{
		return WriteHeader(contentLength, outerContentType, new ByteWriter(new byte[5]));
	}

	public static AeadAdditionalData2 WriteHeader(int contentLength, ContentType2 outerContentType, ByteWriter bufferBytes)
	{
		const int TlsProtocolVersion1_2 = 0x0303;

		bufferBytes.Position = 0;
		bufferBytes.WriteByte((byte)outerContentType);
		bufferBytes.WriteUInt16(TlsProtocolVersion1_2);
		bufferBytes.WriteUInt16((ushort)contentLength);

		ByteSegment<byte> fragmentHeaderBytes = bufferBytes.qmtx();

		return new AeadAdditionalData2(fragmentHeaderBytes);
	}
}
