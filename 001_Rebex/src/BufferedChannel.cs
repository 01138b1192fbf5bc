/*
 * Serves bytes already held in a pending segment to readers before reading from the wrapped
 * channel. Writes, flushes, close and dispose go straight to the wrapped channel, so only
 * ReadSomeAsync ever sees the pending bytes.
 */
using System;
using System.Threading.Tasks;

internal class BufferedChannel : ChannelBase, IAsyncStreamPipe, IAsyncReader, IChannelSession, IDisposable, IFlushable
{
	public BufferedChannel(ChannelBase inner, ArraySegment<byte> pending)
	{
		this.inner = inner;
		this.pending = pending;
	}

	public void Dispose()
	{
		this.inner.Dispose();
	}

	public Task FlushAsync()
	{
		return this.inner.FlushAsync();
	}

	public Task<int> ReadSomeAsync(ArraySegment<byte> buffer)
	{
		// Example: 10 pending bytes and a 4-byte buffer copy 4 bytes and leave 6 pending. The
		// wrapped channel is read only once pending is empty.
		if (this.pending.Count > 0)
		{
			int count = Math.Min(this.pending.Count, buffer.Count);
			Array.Copy(this.pending.Array, this.pending.Offset, buffer.Array, buffer.Offset, count);
			this.pending = new ArraySegment<byte>(this.pending.Array, this.pending.Offset + count, this.pending.Count - count);
			return TaskUtilities.FromResult<int>(count);
		}
		return this.inner.ReadSomeAsync(buffer);
	}

	public Task<int> WriteSegmentAsync(ArraySegment<byte> data)
	{
		return this.inner.WriteSegmentAsync(data);
	}

	public Task CloseAsync()
	{
		return this.inner.CloseAsync();
	}

	private readonly ChannelBase inner;

	private ArraySegment<byte> pending;
}
