/// <summary>
/// Parses a finished body by taking all header.Length bytes as the verify data; there is no inner
/// length field.
/// </summary>
internal class FinishedDeserializer : MessageDeserializer<FinishedMessage>
{
    public FinishedDeserializer(ExtensionRules extensionMessagesRules)
        : base(extensionMessagesRules)
    {
    }

    protected override FinishedMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        byte[] verifyData = reader.ReadBytes((int)header.Length);
        return new FinishedMessage(header, (ByteSegment<byte>)verifyData);
    }
}
