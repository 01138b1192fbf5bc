/// <summary>
/// Writes a certificate verify body as a two-byte scheme, a two-byte signature length and the
/// signature bytes, in the order KeyShareDeserializer reads them.
/// </summary>
internal class KeyShareSerializer : MessageSerializer<CertificateVerifyMessage>
{
    protected override void WriteBody(ByteWriter packetStream, CertificateVerifyMessage message)
    {
        var algorithm = message.Algorithm;
        packetStream.WriteUInt16((ushort)algorithm);

        var signature = message.Signature;
        packetStream.WriteUInt16((ushort)signature.Count);

        ByteWriterExtensions.WriteBytes(packetStream, message.Signature);
    }
}
