/*
 * Channel wrapper that serves reads from a held byte segment first and passes reads to the wrapped
 * channel once that segment is used up. Writes, flush, close and dispose go to the wrapped
 * channel. The segment shrinks as reads consume it, so a single read never mixes bytes from both
 * sources.
 */
using System;
using System.Threading.Tasks;
using Rebex.Utils;

internal class PrebufferedChannel : ChannelBase, IAsyncStreamPipe, IAsyncReader, IChannelSession, IDisposable, IFlushable {

    private readonly ChannelBase realChannel;
    [ReadOnlyField]
    private ByteSegment<byte> downgradeSignal;
    private readonly ErrorPropagation suppressCleanupSwitch;

    public PrebufferedChannel(
            ChannelBase realChannel,
            ByteSegment<byte> downgradeSignal
        ) {
        if (realChannel == null) {
            throw new ArgumentNullException(nameof(realChannel));
        }

        this.realChannel = realChannel;
        this.downgradeSignal = downgradeSignal;

        this.suppressCleanupSwitch = new ErrorPropagation();
    }

    public void Dispose() {
        this.realChannel.Dispose();
    }

    public Task FlushAsync() {
        return this.realChannel.FlushAsync();
    }

    public Task<int> ReadSomeAsync(ArraySegment<byte> buffer) {
        // A zero-length request returns 0 without touching the held bytes or the wrapped channel.
        if (buffer.Count == 0) {
            return TaskUtilities.ZeroResult;
        }

        if (this.downgradeSignal.IsEmpty)
            return this.realChannel.ReadSomeAsync(buffer);

        // Example: 5 held bytes and a 3-byte buffer give 3 bytes now and 2 on the next read, after
        // which reads reach the real channel.
        var dataLen = Math.Min(this.downgradeSignal.Count, buffer.Count);
        var downgradeSignal = this.downgradeSignal.Slice(0, dataLen);
        downgradeSignal.CopyTo((ByteSegment<byte>)buffer);
        this.downgradeSignal = this.downgradeSignal.Slice(dataLen);

        return TaskUtilities.FromResult(dataLen);
    }

    public Task<int> WriteSegmentAsync(ArraySegment<byte> buffer) {
        if (this.suppressCleanupSwitch.IsSet)
            return TaskUtilities.FromResult(buffer.Count);

        return this.realChannel.WriteSegmentAsync(buffer);
    }

    public Task CloseAsync() {
        return this.realChannel.CloseAsync();
    }
}
