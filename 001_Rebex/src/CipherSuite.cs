/// <summary>
/// Serializes a HandshakeMessage into a ByteSegment of bytes.
/// </summary>
internal interface CipherSuite
{
	ByteSegment<byte> Serialize(HandshakeMessage message);
}
