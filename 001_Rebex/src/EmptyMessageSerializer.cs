/// <summary>
/// Writes no body bytes, so the output is just the four-byte header.
/// </summary>
internal class EmptyMessageSerializer : MessageSerializer<EndOfEarlyDataMessage>
{
    protected override void WriteBody(ByteWriter packetStream, EndOfEarlyDataMessage message)
    {
    }
}
