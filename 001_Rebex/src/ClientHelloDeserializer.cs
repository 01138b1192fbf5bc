/// <summary>
/// Parses the body of a client hello handshake message in wire order: the protocol version, a
/// 32-byte random, a session id prefixed by a one-byte length, a cipher suite list, and compression
/// methods prefixed by a one-byte length. It then reads the extensions through the base class and
/// builds a ClientHelloMessage from these values.
/// </summary>
internal class ClientHelloDeserializer : MessageDeserializer<ClientHelloMessage>
{
    public ClientHelloDeserializer(ExtensionRules extensionMessagesRules) : base(extensionMessagesRules)
    {
    }

    protected override ClientHelloMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        var version = (ProtocolVersion) reader.ReadUInt16();

        byte[] random = reader.ReadBytes(32);
        var sessionIdLength = reader.ReadByte();
        var sessionId = ReaderExtensions.ReadBytesOrEmpty(reader, sessionIdLength);

        var cipherSuitesLength = reader.ReadUInt16();
        // The prefix counts bytes and each suite takes two bytes, so a prefix of 6 gives 3 suites.
        var cipherSuiteCount = cipherSuitesLength / 2;
        ushort[] cipherSuites = ReaderExtensions.ReadArray<ushort>(reader, ReadCipherSuite, cipherSuiteCount);

        var compressionLength = reader.ReadByte();
        var compressionMethods = ReaderExtensions.ReadBytesOrEmpty(reader, compressionLength);
        var extensions = ReadExtensions(reader, header);

        return new ClientHelloMessage(header, version, (ByteSegment<byte>)random, sessionId, (ByteSegment<ushort>)cipherSuites, compressionMethods, extensions);
    }

    private static ushort ReadCipherSuite(IBinaryReader reader)
    {
        return reader.ReadUInt16();
    }
}
