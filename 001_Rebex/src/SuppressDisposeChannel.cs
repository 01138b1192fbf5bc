/*
 * Pass-through channel that skips dispose, flush and close while a caller-supplied
 * ErrorPropagation switch is set, so the inner channel can outlive this wrapper. Reads and writes
 * always reach the inner channel. The switch is checked at each call, not at construction, so
 * setting it later still takes effect.
 */
using System;
using System.Threading.Tasks;

internal class SuppressDisposeChannel : ChannelBase, IAsyncStreamPipe, IAsyncReader, IChannelSession, IDisposable, IFlushable {
    private readonly ChannelBase innerChannel;
    private readonly ErrorPropagation suppressCleanupSwitch;

    public SuppressDisposeChannel(ChannelBase innerChannel, ErrorPropagation suppressCleanupSwitch) {
        if (innerChannel == null) {
            throw new ArgumentNullException(nameof(innerChannel));
        }
        if (suppressCleanupSwitch == null) {
            throw new ArgumentNullException(nameof(suppressCleanupSwitch));
        }
        this.innerChannel = innerChannel;
        this.suppressCleanupSwitch = suppressCleanupSwitch;
    }

    /// <summary>
    /// Disposing while the switch is set leaves the inner channel open, and whoever set the switch
    /// stays responsible for cleaning it up.
    /// </summary>
    public void Dispose() {
        if (!this.suppressCleanupSwitch.IsSet) {
            // not suppressing, close underlaying layer as well
            this.innerChannel.Dispose();
        }
    }

    public Task FlushAsync() {
        if (this.suppressCleanupSwitch.IsSet) {
            return TaskUtilities.CompletedTask;
        }

        return this.innerChannel.FlushAsync();
    }

    public Task<int> ReadSomeAsync(ArraySegment<byte> s) {
        return this.innerChannel.ReadSomeAsync(s);
    }

    public Task<int> WriteSegmentAsync(ArraySegment<byte> s) {
        return this.innerChannel.WriteSegmentAsync(s);
    }

    public Task CloseAsync() {
        if (this.suppressCleanupSwitch.IsSet)
            return TaskUtilities.CompletedTask;

        return this.innerChannel.CloseAsync();
    }
}
