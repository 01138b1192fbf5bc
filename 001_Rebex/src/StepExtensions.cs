/*
 * Classifies a Tls13Error and converts it into what callers need: an exception to throw, an alert
 * to send, or yes/no answers about cancellation and closure. Each check inspects the error's
 * optional Exception or Alert through Match, whose second branch handles the absent case.
 */
using System;


internal static class StepExtensions {

	public static bool IsRetryable(this Tls13Error error) {
		if (error == null) throw new ArgumentNullException("error");
		return error.Exception.Match<bool>(exception => exception is ChannelClosedException, () => false);
	}


	public static bool IsTimeout(this Tls13Error error) {
		if (error == null) throw new ArgumentNullException("error");
		return error.Exception.Match<bool>(exception => exception is DowngradeRequiredException, () => false);
	}


	public static Exception ToTlsException(this Tls13Error error, Cancellation cancellation) {
		if (error == null) throw new ArgumentNullException("error");
		return error.Exception.Match<Exception>(
			exception => {
				OperationCanceledException canceledException = exception as OperationCanceledException;
				// A cancellation exception passes through unwrapped only while the caller's own
				// token is not cancelled; every other exception is wrapped in a Tls13Exception
				// with the error message.
				if (canceledException != null && !cancellation.CancelToken.IsCancellationRequested)
					return exception;
				return Tls13Exception.CreateWithMessage(error.Message, exception);
			},
			() => {
				// With no exception, the alert's text replaces an empty message.
				string message = string.IsNullOrEmpty(error.Message) ? error.Alert.ToString() : error.Message;
				return Tls13Exception.CreateWithMessage(message, null);
			});
	}


	public static bool IsCancelledFailure(this Tls13Error error, Cancellation cancellation) {
		if (error == null) throw new ArgumentNullException("error");
		return error.Exception.Match<bool>(
			exception => {
				// Mirrors the pass-through case in ToTlsException, so both agree on which
				// cancellations are reported raw.
				if (exception is OperationCanceledException)
					return !cancellation.CancelToken.IsCancellationRequested;
				return false;
			},
			() => false);
	}


	public static bool IsCloseNotify(this Tls13Error error) {
		return error.Alert.Match<bool>(alert => alert.Description == MessageKind.Unknown, () => false);
	}


	public static TlsAlert ToAlert(this Tls13Error error) {
		if (error == null) throw new ArgumentNullException("error");
		return error.Alert.Match<TlsAlert>(
			alert => alert,
			() => {
				// With no stored alert, a fatal one is built whose description is mapped from the
				// exception, or InternalError when there is none.
				MessageKind description = error.Exception.Match<MessageKind>(exception => ExceptionExtensions.ToAlert(exception), () => MessageKind.InternalError);
				return new TlsAlert(StatusCode2.Fatal, description);
			});
	}


	public static bool IsNonCancellationFailure(this Tls13Error error) {
		if (error == null) throw new ArgumentNullException("error");
		// A propagated error never counts; otherwise any error except a cancellation exception
		// counts, including one with no exception.
		if (error.IsErrorPropagated) return false;
		return error.Exception.Match<bool>(exception => !(exception is OperationCanceledException), () => true);
	}

}
