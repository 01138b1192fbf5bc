/*
 * Asynchronous channel contract that combines many stream and session interfaces with an Id. Its
 * tasks complete when the channel is ready, when a CertificateProfile is known and when the
 * channel is finished, and StartAsync takes HandshakeSettings.
 */
using System;
using System.Threading.Tasks;

internal interface ChannelBase2 : ChannelBase, IAsyncStreamPipe, IProtocolClient, IStreamSender, IAsyncReader, IChannelSession, IDisposable, IFlushable
{
	int ChannelId { get; }

	Task<ChannelBase> LowerLayerTask { get; }

	Task HandshakeCompletion { get; }

	Task<CertificateProfile> SessionInfo { get; }

	Task WriteAsync(HandshakeSettings settings);

	Task<ByteSegment<ResumableSession>> ReceiveRecords();
}
