/*
 * Handles incoming alert records. MatchesRecord accepts successful alert records and every error.
 * CreateRecordHandler returns a delegate that parses the record content with an AlertReader, logs
 * the alert, and returns it as a failed result. The reader and log sink are captured in a fresh
 * AlertContext for each CreateRecordHandler call, while the matcher delegates are cached in static
 * fields.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
internal static class TlsAlertProcessor {
    static Func<Tls13Error, bool> errorMatcher;
    static Func<DeserializeRecordResult, bool> recordMatcher;
    static void LogAlert(ILogSink log, TlsAlert alert) {
        // The readable description is formatted only when Debug logging is enabled. The Verbose
        // write is not guarded here.
        if (LogHelper.IsEnabled(log, Rebex.LogLevel.Debug)) {
            LogHelper.Write(log, Rebex.LogLevel.Debug, "TLS", "Alert:{0} was received.", alert.GetDescriptionText());
        }
        LogHelper.Write(log, Rebex.LogLevel.Verbose, "TLS", "Received {0}.", alert);
    }
    public static Func<Tls13Result<DeserializeRecordResult>, Task<Tls13Result<TlsAlert>>> CreateRecordHandler(AlertReader deserializer, ILogSink log) {
        TlsAlertProcessor.AlertContext context = new TlsAlertProcessor.AlertContext();
        // Each argument is stored first and then checked. The exceptions still fire before any
        // delegate is handed out.
        context.reader = deserializer;
        if ((context.reader == null)) { throw new ArgumentNullException("deserializer"); }
        context.logger = log;
        if ((context.logger == null)) { throw new ArgumentNullException("log"); }
        return new Func<Tls13Result<DeserializeRecordResult>, Task<Tls13Result<TlsAlert>>>(context.ReadAlert);
    }
    public static bool MatchesRecord(Tls13Result<DeserializeRecordResult> result, ISessionContext context) {
        return result.Match<bool>((errorMatcher ?? (errorMatcher = new Func<Tls13Error, bool>(TlsAlertProcessor.MatchError))),
                              (recordMatcher ?? (recordMatcher = new Func<DeserializeRecordResult, bool>(TlsAlertProcessor.IsMatchingRecord))));
    }
    static bool MatchError(Tls13Error error) {
        return true;
    }
    static bool IsMatchingRecord(DeserializeRecordResult record) {
        // Only successful records with Alert2 content match; errors match through MatchError.
        return ((record.RecordType == EndpointRole.Success) && (record.ContentType == ContentType2.Alert2));
    }
    sealed class AlertContext {
        public AlertReader reader;
        public ILogSink logger;

        public AlertContext()
        {
        }

        public Task<Tls13Result<TlsAlert>> ReadAlert(Tls13Result<DeserializeRecordResult> result)
        {
            DeserializeRecordResult record = result.Value;
            // The record content bytes are read through a ByteWriter that serves as the binary
            // reader.
            IBinaryReader input = new ByteWriter(record.ContentKey);
            TlsAlert alert = this.reader.ReadAlert(input);
            TlsAlertProcessor.LogAlert(this.logger, alert);
            // The parsed alert becomes a Tls13Error with no inner exception. It is returned
            // through the failure side of the result in an already-completed task.
            Tls13Error error = new Tls13Error(alert, Maybe<Exception>.None, true);
            return TaskExtensions2.FromResult<Tls13Result<TlsAlert>>(ObservableExtensions.CastToDeferred<TlsAlert>(error));
        }
    }
}
