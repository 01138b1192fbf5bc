/*
 * Supplies cached delegates for handling records. One predicate accepts any error or a successful
 * application-data record. One handler turns such a record into a ReceivedDataMessage. A
 * transition handler either releases a pending request or emits an empty alert message. A last
 * factory wraps a TLS alert as a failed result. Each delegate is created on first request and
 * stored in a static field, so later calls get the same instance back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
internal static class ChannelHandlers {
    /// <summary>
    /// These fields are filled lazily by the Get methods and by MatchesResult.
    /// </summary>
    static Func<TlsAlert, Task<Tls13Result<ChannelMessage>>> messageTaskFactory;
    static Func<StateTransition, Unit, ISessionContext, Task<ChannelResult<Unit, ChannelMessage>>> receiveFactory;
    static Func<DeserializeRecordResult, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<ChannelMessage>>>> sendFactory;
    static Func<Tls13Error, bool> errorMatcher;
    static Func<DeserializeRecordResult, bool> recordMatcher;
    /// <summary>
    /// Wraps the alert in a Tls13Error and returns it, converted with CastToDeferred, as an
    /// already-completed task.
    /// </summary>
    static Task<Tls13Result<ChannelMessage>> CreateAlertResult(TlsAlert alert) {
        Tls13Error error = new Tls13Error(alert);
        return TaskExtensions2.FromResult<Tls13Result<ChannelMessage>>(ObservableExtensions.CastToDeferred<ChannelMessage>(error));
    }
    static Task<ChannelResult<Unit, ChannelMessage>> CreateAlertMessage(StateTransition transition, Unit state, ISessionContext context) {
        // The context policy is expected to be a Cancellation here.
        Cancellation request = context.Policy as Cancellation;
        // With more than one pending request, the request is released and an empty message
        // sequence is returned. Otherwise one Alert2 message with empty data, carrying the
        // request, is emitted.
        if ((request.PendingCount > 1)) {
            request.Release();
            return TaskExtensions2.FromResult<ChannelResult<Unit, ChannelMessage>>(ResultBuilder.FromMany<ChannelMessage, Unit>(Unit.Default, Enumerable.Empty<ChannelMessage>()));
        }
        ChannelMessage message = new ReceivedDataMessage(ByteSegment<byte>.Empty, ContentType2.Alert2, request);
        return TaskExtensions2.FromResult<ChannelResult<Unit, ChannelMessage>>(ResultBuilder.FromSingle<ChannelMessage, Unit>(Unit.Default, message));
    }
    static Task<ChannelResult<Unit, Tls13Result<ChannelMessage>>> CreateDataMessage(DeserializeRecordResult record, Unit state, ISessionContext context) {
        // The record's ContentKey bytes become the message data. The policy is cast with as, so a
        // policy that is not a SegmentBuffer passes null, and the ReceivedDataMessage constructor
        // throws ArgumentNullException.
        ChannelMessage message = new ReceivedDataMessage(record.ContentKey, ContentType2.ApplicationData2, (context.Policy as SegmentBuffer));
        return TaskExtensions2.FromResult<ChannelResult<Unit, Tls13Result<ChannelMessage>>>(ResultBuilder.FromSingle<Tls13Result<ChannelMessage>, Unit>(Unit.Default, ObservableExtensions.ToDeferred<ChannelMessage>(message)));
    }
    static bool MatchError(Tls13Error error) {
        // Every error matches, so errors are routed to this handler as well.
        return true;
    }
    static bool IsApplicationData(DeserializeRecordResult record) {
        // Only successful records whose content type is application data match.
        return ((record.RecordType == EndpointRole.Success) && (record.ContentType == ContentType2.ApplicationData2));
    }
    public static Func<TlsAlert, Task<Tls13Result<ChannelMessage>>> GetMessageTaskFactory() {
        return messageTaskFactory ?? (messageTaskFactory = new Func<TlsAlert, Task<Tls13Result<ChannelMessage>>>(ChannelHandlers.CreateAlertResult));
    }
    public static Func<StateTransition, Unit, ISessionContext, Task<ChannelResult<Unit, ChannelMessage>>> GetReceiveFactory() {
        return receiveFactory ?? (receiveFactory = new Func<StateTransition, Unit, ISessionContext, Task<ChannelResult<Unit, ChannelMessage>>>(ChannelHandlers.CreateAlertMessage));
    }
    public static Func<DeserializeRecordResult, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<ChannelMessage>>>> GetSendFactory() {
        return sendFactory ?? (sendFactory = new Func<DeserializeRecordResult, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<ChannelMessage>>>>(ChannelHandlers.CreateDataMessage));
    }
    /// <summary>
    /// The context argument is not consulted; the result alone decides the match.
    /// </summary>
    public static bool MatchesResult(Tls13Result<DeserializeRecordResult> result, ISessionContext context) {
        return result.Match<bool>((errorMatcher ?? (errorMatcher = new Func<Tls13Error, bool>(ChannelHandlers.MatchError))),
                              (recordMatcher ?? (recordMatcher = new Func<DeserializeRecordResult, bool>(ChannelHandlers.IsApplicationData))));
    }
}
