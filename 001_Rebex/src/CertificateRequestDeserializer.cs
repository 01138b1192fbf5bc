/// <summary>
/// Reads a certificate request body: a one-byte length and that many request-context bytes, then
/// the extension block, whose types ReadExtensions checks against the rules for this message type.
/// </summary>
internal class CertificateRequestDeserializer : MessageDeserializer<CertificateRequestMessage>
{
    public CertificateRequestDeserializer(ExtensionRules extensionMessagesRules) : base(extensionMessagesRules)
    {
    }

    protected override CertificateRequestMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        var contextLength = reader.ReadByte();
        var requestContext = ReaderExtensions.ReadBytesOrEmpty(reader, contextLength);
        var extensions = ReadExtensions(reader, header);

        return new CertificateRequestMessage(header, requestContext, extensions);
    }
}
