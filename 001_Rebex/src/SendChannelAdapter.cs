/// <summary>
/// Turns an async stream pipe into a send callback. The callback writes each message's payload
/// using the message's delay and cancellation token, then reports how many bytes it sent.
/// </summary>
internal static class SendChannelAdapter
{
    public static System.Func<InboundMessage, System.Threading.Tasks.Task<int>> CreateSendFunc(
        IAsyncStreamPipe sendChannel)
    {
        if (sendChannel == null)
        {
            throw new System.ArgumentNullException(nameof(sendChannel));
        }
        return async (input) =>
        {
            var payload = input.Payload;
            // An empty payload is never written and counts as zero bytes sent.
            if (payload.IsEmpty)
            {
                return 0;
            }
            await ChannelExtensions
                .WriteBytesWithTimeSpanAndToken(sendChannel, payload, input.Delay, input.CancelToken)
                .ConfigureAwait(false);

            return payload.Count;
        };
    }
}
