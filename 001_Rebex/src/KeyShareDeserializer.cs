/// <summary>
/// Parses a certificate verify body: a two-byte signature scheme, a two-byte signature length, then
/// that many signature bytes.
/// </summary>
internal class KeyShareDeserializer : MessageDeserializer<CertificateVerifyMessage>
{
    public KeyShareDeserializer(ExtensionRules extensionMessagesRules) : base(extensionMessagesRules)
    {
    }

    protected override CertificateVerifyMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        var algorithm = (SignatureScheme) reader.ReadUInt16();
        var signatureLength = reader.ReadUInt16();
        var signature = ReaderExtensions.ReadBytesOrEmpty(reader, signatureLength);

        return new CertificateVerifyMessage(header, algorithm, signature);
    }
}
