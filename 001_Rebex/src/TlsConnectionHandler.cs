/*
 * Builds a generic pipeline step that passes successful results through unchanged. For an error
 * result it first awaits the error handler. Then, for errors that are non-cancellation failures
 * and for which MarkPropagated returns true, it logs the error, serializes an alert and starts
 * sending it on the socket without waiting. Every path that returns hands back the original
 * message with Unit.Default as state.
 */
using System;
using System.Threading.Tasks;

internal static class TlsConnectionHandler {
   public static Func<Tls13Result<T>, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<T>>>> CreateConnectionHandler<T>(ITlsSocket socket, Func<Tls13Error, ISessionContext, Task> errorHandler, AlertWriter alertSerializer, ILogSink log) {
   if (socket == null) { throw new ArgumentNullException("mainChannelCreator"); }
   if (alertSerializer == null) { throw new ArgumentNullException("alertSerializer"); }
   if (log == null) { throw new ArgumentNullException("log"); }
   // A missing handler is replaced by one that completes at once, so later calls need no null
   // checks.
   if (errorHandler == null) { errorHandler = new Func<Tls13Error, ISessionContext, Task>(DefaultErrorHandler<T>); }
   Func<Tls13Error, ISessionContext, Task> sendDelegate = AsyncHelper.ToTaskFunc<Tls13Error, ISessionContext>(errorHandler);
      
   return async (message, unit, context) => {
      try {
         if (message.HasValue) {
            return ResultBuilder.FromSingle<Tls13Result<T>, Unit>(Unit.Default, message);
         }
         Tls13Error error = message.Error;
         
         // The handler runs before the alert decision, so it sees every error, including ones that
         // never produce an alert.
         await TaskExtensions2.ConfigureAwait(sendDelegate(error, context), false);
         
         // Cancellations, non-failures and errors for which MarkPropagated returns false leave
         // without logging or sending an alert.
         if (!StepExtensions.IsNonCancellationFailure(error) || !error.MarkPropagated()) {
            return ResultBuilder.FromSingle<Tls13Result<T>, Unit>(Unit.Default, message);
         }
         
         LogError(log, error);
         
         TlsAlert header = StepExtensions.ToAlert(error);
         // A close-notify error marks the send as final.
         bool isFinal = StepExtensions.IsCloseNotify(error);
         
         ByteSegment<byte> buffer = SerializeAlert(header, alertSerializer);
         
         // Not awaited. A failed send is reported through the error handler from the continuation
         // instead of to this step's caller.
         SendAlert(buffer, header, socket, isFinal, sendDelegate);
      } catch (Exception ex) {
         // If ThrowUnwrapped returns, the exception is cast to Tls13Error and reported, and
         // execution falls through to return the message.
         TlsThrowHelper.ThrowUnwrapped(ex);
         
         await TaskExtensions2.ConfigureAwait(sendDelegate((Tls13Error)ex, context), false);
      }
      
      return ResultBuilder.FromSingle<Tls13Result<T>, Unit>(Unit.Default, message);
   };
}
   
   private static void LogError(ILogSink log, Tls13Error error) {
   // Close-notify errors and disabled error logging produce no output.
   if (!LogHelper.IsEnabled(log, Rebex.LogLevel.Error) || StepExtensions.IsCloseNotify(error)) {
      return;
   }
   
   if (!string.IsNullOrEmpty(error.Message)) {
      LogHelper.Write(log, Rebex.LogLevel.Error, "TLS", "An error occurred: {0}", error.Message);
   }
   
   // When an exception is present the method returns here, so the alert is logged only for errors
   // without one.
   if (error.Exception.HasValue) {
      LogHelper.Write(log, Rebex.LogLevel.Error, "TLS", "An error occurred: {0}", error.Exception.Value);
      return;
   }
   
   if (error.Alert.HasValue) {
      LogHelper.Write(log, Rebex.LogLevel.Error, "TLS", "An error occurred: {0}.", error.Alert.Value);
   }
   }
   
   private static void SendAlert(ByteSegment<byte> buffer, TlsAlert header, ITlsSocket socket, bool isFinal, Func<Tls13Error, ISessionContext, Task> errorHandler) {
      // The continuation has no session context, so a send failure is reported with
      // DefaultContext.Instance.
      TaskExtensions2.ContinueWithResult2<int, Task>(
         socket.SendAsync(new PayloadEnvelope(buffer, ContentType2.Alert2, header), Maybe<CipherSuiteDescriptor>.None, Maybe<CipherSuiteDescriptor>.None, isFinal),
         async sendTask => {
            if (sendTask.IsFaulted) {
               TlsThrowHelper.ThrowUnwrapped(sendTask.Exception);
               
               await TaskExtensions2.ConfigureAwait(errorHandler((Tls13Error)sendTask.Exception, (ISessionContext)DefaultContext.Instance), false);
            }
         });
   }
   
   private static ByteSegment<byte> SerializeAlert(TlsAlert alert, AlertWriter alertSerializer) {
   // Each alert is serialized into a fresh writer, and its array is returned as the segment.
   ByteWriter writer = new ByteWriter();
      alertSerializer.WriteAlert(alert, writer);
   return (ByteSegment<byte>)writer.ToArray();
   }
   
   
   private static Task DefaultErrorHandler<T>(Tls13Error error, ISessionContext context) => TaskUtilities.CompletedTask;
   
}
