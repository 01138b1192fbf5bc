/// <summary>
/// Writes the body as the extension block alone, with its two-byte length prefix.
/// </summary>
internal class EncryptedExtensionsSerializer : MessageSerializer<EncryptedExtensionsMessage>
{
    protected override void WriteBody(ByteWriter packetStream, EncryptedExtensionsMessage message)
    {
        WriteExtensions(packetStream, message);
    }
}
