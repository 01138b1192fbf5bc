/// <summary>
/// Writes the verify data straight after the header, with no length prefix of its own.
/// </summary>
internal class FinishedSerializer : MessageSerializer<FinishedMessage>
{
    protected override void WriteBody(ByteWriter packetStream, FinishedMessage message)
    {
        var verifyData = message.VerifyData;
        ByteWriterExtensions.WriteBytes(packetStream, verifyData);
    }
}
