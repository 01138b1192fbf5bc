/// <summary>
/// Parses an encrypted extensions body, which consists only of an extension block; each extension
/// type is checked against the rules for this message.
/// </summary>
internal class EncryptedExtensionsDeserializer : MessageDeserializer<EncryptedExtensionsMessage>
{
    public EncryptedExtensionsDeserializer(ExtensionRules extensionMessagesRules) : base(extensionMessagesRules)
    {
    }

    protected override EncryptedExtensionsMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        var extensions = ReadExtensions(reader, header);
        return new EncryptedExtensionsMessage(header, extensions);
    }
}
