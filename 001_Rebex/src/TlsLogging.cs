using System;
using System.Threading.Tasks;
using Rebex;

internal static class TlsLogging
{
	public static Func<int, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<ChannelMessage>>>> CreateRecordHandler(ILogSink log)
	{
		HandlerContext context = new HandlerContext();
		context.Log = log;
		if (context.Log == null) {
			throw new ArgumentNullException("log");
		}
		return context.ProcessRecordAsync;
	}

	private static void LogTlsSend(ILogSink log, InboundMessage message)
	{
		ContentType2 contentType = message.Settings;
		switch (contentType) {
			default: {
				break;
			}
			case ContentType2.ChangeCipherSpec: {
				// change cipher spec
				log.Write(LogLevel.Debug, "TLS", "CipherSpec:ChangeCipherSpec was sent.");
				break;
			}
			case ContentType2.Alert2: {
				TlsAlert tlsAlert = (message.Values.GetValueOrDefault() as TlsAlert);
				if (tlsAlert != null) {
					// tlsAlert is TlsAlert
					if (!LogHelper.IsEnabled(log, LogLevel.Debug)) {
						break;
					}
					LogHelper.Write(log, LogLevel.Debug, "TLS", "Alert:{0} was sent.", new object[]
					{
							tlsAlert.GetDescriptionText()
					});
				} else {
					// tlsAlert is not TlsAlert
					// log only that an alert was sent
					log.Write(LogLevel.Debug, "TLS", "Alert:Alert was sent.");
				}
				break;
			}
			case ContentType2.Handshake: {
				// log more detailed information about the sent message
				HandshakeMessage handshakeMessage = (message.Values.GetValueOrDefault() as HandshakeMessage);
				if (handshakeMessage != null) {
					// handshakeMessage is HandshakeMessage
					if (!LogHelper.IsEnabled(log, LogLevel.Debug)) {
						break;
					}
					LogHelper.Write(log, LogLevel.Debug, "TLS", "HandshakeMessage:{0} was sent.", new object[]
					{
							handshakeMessage.GetMessageName()
					});
				} else {
					// handshakeMessage is not HandshakeMessage
					// log only that something was sent
					log.Write(LogLevel.Debug, "TLS", "HandshakeMessage:HandshakeMessage was sent.");
				}
				break;
			}
		}
	}

	private sealed class HandlerContext
	{
		public ILogSink Log;

		public Task<ChannelResult<Unit, Tls13Result<ChannelMessage>>> ProcessRecordAsync(int priority, Unit input, ISessionContext context)
		{
			InboundMessage message = context.Policy as InboundMessage;
			// the record was sent by this connection, log which message it was
			LogTlsSend(Log, message);
			ByteSegment<byte> payload = message.Payload;
			ChannelMessage sent = new DataSentMessage(message, payload.Count);
			return TaskExtensions2.FromResult<ChannelResult<Unit, Tls13Result<ChannelMessage>>>(ResultBuilder.FromSingle<Tls13Result<ChannelMessage>, Unit>(Unit.Default, ObservableExtensions.ToDeferred<ChannelMessage>(sent)));
		}
	}
}
