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

		bufferBytes.ukpe = 0;
		bufferBytes.gpjh((byte)outerContentType);
		bufferBytes.gpjj(TlsProtocolVersion1_2);
		bufferBytes.gpjj((ushort)contentLength);

		ByteSegment<byte> fragmentHeaderBytes = bufferBytes.qmtx();

		return new AeadAdditionalData2(fragmentHeaderBytes);
	}
}
