/*
 * Supplies the static callbacks used while receiving: a handshake-record handler, an alert
 * handler, and predicates that decide whether a deserialized record ends reading or a message
 * closes the connection. Each delegate is stored in a static field the first time it is requested,
 * and later calls return that same instance. Both handlers take the SegmentBuffer held in the
 * context's Policy, set its Limit, and pass it to Complete. Complete returns an already finished
 * task whose ChannelResult pairs Unit.Default with the buffer as a successful result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

internal class ConnectionHandlers {
  private static Func<DeserializeRecordResult, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<SegmentBuffer>>>> handshakeHandler = null;
  
  public static Func<DeserializeRecordResult, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<SegmentBuffer>>>> GetHandshakeHandler() {
    // Created on the first call only, so every caller shares one delegate instance.
    if (handshakeHandler == null) handshakeHandler = OnHandshakeRecord;
    return handshakeHandler;
  }

  private static Func<Tls13Error, bool> errorPredicate = null;
  private static Func<DeserializeRecordResult, bool> recordPredicate = null;
  public static Func<HandshakeMessage, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<SegmentBuffer>>>> GetAlertHandler() {
    if (alertHandler == null) alertHandler = OnAlertMessage;
    return alertHandler;
  }

  private static Func<HandshakeMessage, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<SegmentBuffer>>>> alertHandler = null;
  /// <summary>
  /// An error result never counts as complete. A record counts as complete only when its RecordType
  /// is Pending or Failure, so Success records do not end reading.
  /// </summary>
  public static bool IsCompleteRecord(Tls13Result<DeserializeRecordResult> result, ISessionContext context) {
    if (errorPredicate == null) errorPredicate = IsErrorComplete;
    if (recordPredicate == null) recordPredicate = IsRecordComplete;
    return result.Match(errorPredicate, recordPredicate);
  }
  
  public static bool IsCloseMessage(Tls13Result<HandshakeMessage> result, ISessionContext context) {
    // Only a successful result can close; an error result gives false.
    if (result.HasValue) return IsTerminatingMessage(result.Value);
    return false;
  }
  
  /// <summary>
  /// Wraps the buffer as a deferred success and returns a task that has already completed, so
  /// callers need not await real work.
  /// </summary>
  private static Task<ChannelResult<Unit, Tls13Result<SegmentBuffer>>> Complete(SegmentBuffer buffer) {
  Tls13Result<SegmentBuffer> result = ObservableExtensions.ToDeferred<SegmentBuffer>(buffer);
    return TaskExtensions2.FromResult(ResultBuilder.FromSingle<Tls13Result<SegmentBuffer>, Unit>(Unit.Default, result));
  }
   
   private static bool IsTerminatingMessage(HandshakeMessage message) => message.Header.MessageType == ContentType.Internal2;
   public ConnectionHandlers() : base() { }
   
   private static Task<ChannelResult<Unit, Tls13Result<SegmentBuffer>>> OnHandshakeRecord(DeserializeRecordResult record, Unit unit, ISessionContext context) {
   SegmentBuffer buffer = context.Policy as SegmentBuffer;
      // The limit becomes the larger of the buffer's resolved limit and the record's padding; for
      // example, 5 and 300 give 300.
      buffer.Limit = Math.Max(buffer.ResolveLimit(0), record.Padding);
      
      return Complete(buffer);
   }
   
   private static Task<ChannelResult<Unit, Tls13Result<SegmentBuffer>>> OnAlertMessage(HandshakeMessage message, Unit unit, ISessionContext context) {
   SegmentBuffer buffer = context.Policy as SegmentBuffer;
      // The buffer limit is taken directly from the message header's Length, cast to int.
      buffer.Limit = (int)message.Header.Length;
      
      return Complete(buffer);
   }
   
   private static bool IsErrorComplete(Tls13Error error) => false;
   private static bool IsRecordComplete(DeserializeRecordResult record) => record.RecordType == EndpointRole.Pending || record.RecordType == EndpointRole.Failure;
}
