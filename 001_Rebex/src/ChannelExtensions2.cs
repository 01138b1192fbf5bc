/*
 * Fluent helpers that wrap a channel in a PrebufferedChannel holding already-read bytes or in a
 * SuppressDisposeChannel configured by the given options. Only the channel argument is
 * null-checked here.
 */
using System;

internal static class ChannelExtensions2
{
	public static ChannelBase WithBuffer(this ChannelBase channel, ByteSegment<byte> buffer)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return new PrebufferedChannel(channel, buffer);
	}

	public static ChannelBase WithOptions(this ChannelBase channel, ErrorPropagation options)
	{
		if (channel == null)
		{
			throw new ArgumentNullException("channel");
		}
		return new SuppressDisposeChannel(channel, options);
	}
}
