/// <summary>
/// Creates the outgoing record callback. For each message it logs the record, uses
/// SendDataRequestExtensions to choose the protocol version, serializes the payload with
/// TlsRecordSerializer, and returns the message carrying the serialized bytes as its buffer.
/// </summary>
internal static class TlsRecordSending
{
    public static System.Func<InboundMessage, System.Threading.Tasks.Task<Tls13Result<InboundMessage>>> CreateRecordSender(
        TlsRecordSerializer recordSerializer,
        HandshakeSettings2 channelSettings,
        ILogSink log)
    {
        if (recordSerializer == null)
        {
            throw new System.ArgumentNullException(nameof(recordSerializer));
        }
        if (channelSettings == null)
        {
            throw new System.ArgumentNullException(nameof(channelSettings));
        }
        if (log == null)
        {
            throw new System.ArgumentNullException(nameof(log));
        }
        // Using a local function to capture var recordSerializer in scope
        System.Threading.Tasks.Task<Tls13Result<InboundMessage>> inputFunc(InboundMessage input)
        {
            // inputFunc is not async, so an exception from logging or WriteRecord reaches the
            // caller directly instead of arriving as a faulted task.
            Tls13Result<InboundMessage> result;
            try
            {
                LogRecord(log, input);
                var protocolVersion = SendDataRequestExtensions.DetermineSendResult(input, channelSettings);
                // Content type, pending items and active context come from the message itself, so
                // a single sender can serve every record type.
                var serializedRecord = recordSerializer.WriteRecord(input.Payload, input.Settings, protocolVersion, input.PendingItems, input.ActiveContext);
                // On success the message is copied with its buffer replaced by the serialized
                // record bytes. An error from the serializer is carried through as the result.
                result = ObservableExtensions.Select(
                    serializedRecord,
                    (WrittenRecord serializerOutput) => input.WithBuffer(serializerOutput.Data));
            }
            finally
            {
                // Subscribe runs whether serialization succeeds or throws.
                input.Subscribe();
            }
            return TaskExtensions2.FromResult(result);
        }
        return inputFunc;
    }
    private static void LogRecord(ILogSink log, InboundMessage input)
    {
        // The payload dump and the alert or handshake detail are written only at Verbose level.
        if (!LogHelper.IsEnabled(log, Rebex.LogLevel.Verbose))
        {
            return;
        }
        LogHelper.WriteData(log, Rebex.LogLevel.Verbose, "TLS",
            StringFormatter.Format("Sending TLS packet ({0}):", new object[] { TlsValueHelper.GetContentTypeName(input.Settings) }),
            input.Payload);
        // After the raw dump, alert and handshake records also log their decoded object, but only
        // when Values holds the matching type. Other content types log nothing further.
        switch (input.Settings)
        {
            case ContentType2.Alert2:
                var inputAsAlert = input.Values.GetValueOrDefault() as TlsAlert;
                if (inputAsAlert == null)
                {
                    break;
                }
                LogHelper.Write(log, Rebex.LogLevel.Verbose, "TLS", "Sending {0}.", new object[] { inputAsAlert });
                break;
            case ContentType2.Handshake:
                var inputAsHandshakeMessage = input.Values.GetValueOrDefault() as HandshakeMessage;
                if (inputAsHandshakeMessage != null)
                {
                    LogHelper.Write(log, Rebex.LogLevel.Verbose, "TLS", "Sending {0}.", new object[] { inputAsHandshakeMessage });
                    break;
                }
                break;
        }
    }
}
