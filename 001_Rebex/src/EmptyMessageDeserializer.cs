/// <summary>
/// Builds an end-of-early-data message from the header alone and reads no body bytes.
/// </summary>
internal class EmptyMessageDeserializer : MessageDeserializer<EndOfEarlyDataMessage>
{
    public EmptyMessageDeserializer(ExtensionRules extensionMessagesRules) : base(extensionMessagesRules)
    {
    }

    protected override EndOfEarlyDataMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        return new EndOfEarlyDataMessage(header);
    }
}
