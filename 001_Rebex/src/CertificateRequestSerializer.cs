/// <summary>
/// Writes a certificate request body in the order its deserializer reads it: context length as one
/// byte, the context bytes, then the length-prefixed extensions.
/// </summary>
internal class CertificateRequestSerializer : MessageSerializer<CertificateRequestMessage>
{
    protected override void WriteBody(ByteWriter packetStream, CertificateRequestMessage message)
    {
        var requestContext = message.RequestContext;
        packetStream.WriteByte((byte)requestContext.Count);

        ByteWriterExtensions.WriteBytes(packetStream, message.RequestContext);

        WriteExtensions(packetStream, message);
    }
}
