/*
 * Maps an exception to a TLS alert kind: a Tls13Exception whose details carry an alert yields that
 * alert's description; otherwise InternalError.
 */
using System;

internal static class ExceptionExtensions
{
    public static MessageKind ToAlert(this Exception exception)
    {
        if (exception == null)
            throw new ArgumentNullException(nameof(exception));

        var tlsException = exception as Tls13Exception;
        if (tlsException == null)
            return MessageKind.InternalError;

        return tlsException.Details.Match<MessageKind>(alert => alert.Description, () => MessageKind.InternalError);
    }
}
