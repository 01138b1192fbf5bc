/*
 * Base TLS 1.3 exception that holds an optional alert and a severity defaulting to Internal. Its
 * factory helpers supply a generic message when none is given. FromException returns an existing
 * Tls13Exception as it is and wraps anything else.
 */
using System;
using System.Runtime.Serialization;

internal partial class Tls13Exception : Rebex.Net.TlsException {

    public Tls13Exception() : this(Maybe<TlsAlert>.None) { }
    public Tls13Exception(Maybe<TlsAlert> registry) : this(String.Empty, null, registry) { }

    public Tls13Exception(string message) : this(message, Maybe<TlsAlert>.None) { }
    public Tls13Exception(string message, Maybe<TlsAlert> registry) : this(message, null, registry) { }

    public Tls13Exception(string message, Exception innerException) : this(message, innerException, Maybe<TlsAlert>.None) { }

    protected Tls13Exception(SerializationInfo info, StreamingContext context) : base(info, context) { }
    /// <summary>
    /// Subclasses override this; DowngradeRequiredException reports Protocol instead.
    /// </summary>
    public virtual ErrorCategory Severity => ErrorCategory.Internal;

    public Maybe<TlsAlert> Details {
        get;
        private set;
    }

    public static Tls13Exception CreateWithMessage(string message, Exception innerException) {
        // A null or empty message is replaced by the generic text, so the exception never carries
        // a blank message.
        var m = string.IsNullOrEmpty(message) ? "TLS 1.3 - Unexpected error. See inner exception for details." : message;
        return new Tls13Exception(m, innerException);
    }

    public static Tls13Exception Wrap(Exception innerException) {
        return Tls13Exception.CreateWithMessage("TLS 1.3 - Unexpected error. See inner exception for details.", innerException);
    }

    public static Tls13Exception FromException(Exception exception) {
        // Passing a Tls13Exception returns that same instance, so repeated calls do not nest
        // wrappers.
        return (exception as Tls13Exception) ?? new Tls13Exception("TLS 1.3 - Unexpected error. See inner exception for details.", exception);
    }

    /// <summary>
    /// Converts by casting the alert's Level and Description each to a byte.
    /// </summary>
    static Rebex.Net.Alert ToAlert(TlsAlert from) => new Rebex.Net.Alert((byte)from.Level, (byte)from.Description);
    static Rebex.Net.Alert NoAlert() => null;

}
