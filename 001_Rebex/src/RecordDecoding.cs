/*
 * Builds the deserialize step of the receive pipeline. Each call prepends the unread fragment kept
 * in the previous DeserializeRecordResult to the new bytes and deserializes the combined data.
 * Successful records are added to the SegmentBuffer in the context's Policy, and Success records
 * are logged. The result is returned, paired with the state for the next call. An error resets
 * that state to Default, so any stored fragment is dropped.
 */
using System;
using System.Threading.Tasks;

internal static class RecordDecoding {
   private static Action<Tls13Error> ignoreError = null;
   public static Func<ByteSegment<byte>, DeserializeRecordResult, ISessionContext, Task<ChannelResult<DeserializeRecordResult, Tls13Result<DeserializeRecordResult>>>> CreateDeserializeHandler(IDeserializer deserializer, ILogSink log) {
      if (deserializer == null) { throw new ArgumentNullException("deserializer"); }
      if (log == null) { throw new ArgumentNullException("log"); }
      
      return (data, previous, context) => {
         // A null state is treated as Default, so the first call needs no prior state.
         previous = previous ?? DeserializeRecordResult.Default;
         
         // Leftover bytes from the last call come first; for example, 3 stored bytes plus 10 new
         // bytes form a 13-byte record.
         ByteSegment<byte> record = ArrayHelper.Concat<byte>(previous.FragmentStart, data);
         // Empty input skips the deserializer and returns Default both as the next state and as
         // the success value.
         if (record.IsEmpty) { return TaskExtensions2.FromResult(ResultBuilder.FromSingle<Tls13Result<DeserializeRecordResult>, DeserializeRecordResult>(DeserializeRecordResult.Default, ObservableExtensions.ToDeferred<DeserializeRecordResult>(DeserializeRecordResult.Default))); }
         
         SegmentBuffer buffer = context.Policy as SegmentBuffer;
         // The deserializer also receives the previous state's Extensions and the buffer's
         // PendingResult and ReplyTarget.
         Tls13Result<DeserializeRecordResult> result = deserializer.Deserialize(record, previous.Extensions, buffer.PendingResult, buffer.ReplyTarget);
         
         HandleRecord(result, (SegmentBuffer)context.Policy, log);
         
         // On error the next state is Default; on success the record itself becomes the state for
         // the next call.
         DeserializeRecordResult next = result.Match<DeserializeRecordResult>(ReturnDefault, PassThrough);
         
         return TaskExtensions2.FromResult(ResultBuilder.FromSingle<Tls13Result<DeserializeRecordResult>, DeserializeRecordResult>(next, result));
      };
   }
   
   /// <summary>
   /// Errors are ignored here because the caller still receives them in the returned result; every
   /// successful record is appended to the buffer.
   /// </summary>
   private static void HandleRecord(Tls13Result<DeserializeRecordResult> result, SegmentBuffer buffer, ILogSink log) {
      if (ignoreError == null) ignoreError = IgnoreError;
      result.Switch(ignoreError, record => {
         buffer.AddSegment(record);
            
         if (record.RecordType == EndpointRole.Success) { LogRecord(log, record); }
             
      });
   }
   
   private static void LogRecord(ILogSink log, DeserializeRecordResult record) {
   // Writes the content type name and the record's ContentKey bytes, only when verbose logging is
   // enabled.
   if (LogHelper.IsEnabled(log, Rebex.LogLevel.Verbose)) {
         LogHelper.WriteData(log, Rebex.LogLevel.Verbose, "TLS", 
	        StringFormatter.Format("Received TLS packet ({0}):", TlsValueHelper.GetContentTypeName(record.ContentType)), record.ContentKey);
	   }
   }
   
   private static void IgnoreError(Tls13Error error) { }
   private static DeserializeRecordResult ReturnDefault(Tls13Error error) => DeserializeRecordResult.Default;
   private static DeserializeRecordResult PassThrough(DeserializeRecordResult record) => record;
}
