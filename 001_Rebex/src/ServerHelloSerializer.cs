/// <summary>
/// Writes a ClientHelloMessage body: a two-byte legacy version, the random bytes, a one-byte
/// session id length and the id, and the cipher suite list with a byte length of count times two
/// (three suites give 6). It then writes a fixed count byte of 1 before the compression method
/// bytes, followed by the extensions. When a preshared key extension is present,
/// packetStream.Available is reduced by that extension's identities length.
/// </summary>
internal class ServerHelloSerializer : MessageSerializer<ClientHelloMessage>
{
    protected override void WriteBody(ByteWriter packetStream, ClientHelloMessage message)
    {
        packetStream.WriteUInt16((ushort)message.LegacyVersion);
        ByteWriterExtensions.WriteBytes(packetStream, message.Random);

        var sessionId = message.SessionId;
        packetStream.WriteByte((byte)sessionId.Count);
        ByteWriterExtensions.WriteBytes(packetStream, message.SessionId);

        var cipherSuites = message.CipherSuites;
        packetStream.WriteUInt16((ushort)(cipherSuites.Count * 2));
        ArrayUtils.ForEach<ushort>(message.CipherSuites, packetStream.WriteUInt16);

        packetStream.WriteByte(1);
        ByteWriterExtensions.WriteBytes(packetStream, message.CompressionMethods);

        WriteExtensions(packetStream, message);

        message.PresharedKeyExtension.Switch(
            extension => packetStream.Available -= extension.GetIdentitiesLength(),
            () => { });
    }
}
