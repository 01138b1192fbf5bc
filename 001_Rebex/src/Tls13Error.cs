/// <summary>
/// Describes a TLS 1.3 failure as an optional alert, an optional exception and a message, plus a
/// flag recording that the error has been propagated. Factory methods and implicit conversions
/// build fatal alerts of a chosen kind, and conversion from an exception yields InternalError. The
/// flag is set at construction when requested or when the alert is remote, and later through
/// MarkPropagated. It is the only state that can change after construction and it takes part in
/// Equals and GetHashCode, so marking an error can change its equality and hash.
/// </summary>
internal class Tls13Error : System.IEquatable<Tls13Error>
{
    private readonly ErrorPropagation errorPropagation;

    private Maybe<TlsAlert> alert;

    private Maybe<System.Exception> exception;

    private string message;

    public Tls13Error(TlsAlert alert)
        : this(alert, Maybe<System.Exception>.None)
    {
    }

    public Tls13Error(TlsAlert alert, string message)
        : this(alert, Maybe<System.Exception>.None, message)
    {
    }

    public Tls13Error(TlsAlert alert, Maybe<System.Exception> exception, string message)
        : this((Maybe<TlsAlert>)alert, exception, message, false)
    {
    }

    public Tls13Error(TlsAlert alert, Maybe<System.Exception> exception)
        : this((Maybe<TlsAlert>)alert, exception, false)
    {
    }

    /// <summary>
    /// Master constructor that every other constructor reaches.
    /// </summary>
    public Tls13Error(Maybe<TlsAlert> alert, Maybe<System.Exception> exception, string message, bool isErrorPropagated)
    {
        // Here alert and exception are the parameters, which hide the fields; a null Maybe becomes
        // None so the Match below cannot hit null. The fields are assigned later through the
        // properties.
        alert = alert ?? MaybeFactory.None<TlsAlert>();
        exception = exception ?? MaybeFactory.None<System.Exception>();
        errorPropagation = new ErrorPropagation();

        // A remote alert counts as already propagated. For example, Maybe holding a remote alert
        // makes Match return true and TrySet runs, while None makes Match return false.
        if (isErrorPropagated || alert.Match(static x => x.IsRemote(), static () => false))
        {
            errorPropagation.TrySet();
        }

        Alert = alert;
        Exception = exception;
        // Message is never null: a null argument becomes the empty string.
        Message = message ?? string.Empty;
    }

    public Tls13Error(Maybe<TlsAlert> alert, Maybe<System.Exception> exception, bool isErrorPropagated)
        : this(alert, exception, string.Empty, isErrorPropagated)
    {
    }

    public bool IsErrorPropagated => errorPropagation.IsSet;

    public Maybe<TlsAlert> Alert
    {
        get => alert;
        private set => alert = value;
    }

    public Maybe<System.Exception> Exception
    {
        get => exception;
        private set => exception = value;
    }

    public string Message
    {
        get => message;
        private set => message = value;
    }

    /// <summary>
    /// Value equality over all four parts. Two errors that differ only in the propagation flag are
    /// not equal.
    /// </summary>
    public bool Equals(Tls13Error other) =>
        !(other is null)
        && (ReferenceEquals(this, other)
            || (IsErrorPropagated == other.IsErrorPropagated && Equals(Alert, other.Alert) &&
                       Equals(Exception, other.Exception) && Equals(Message, other.Message)));

    /// <summary>
    /// Makes the same TrySet call the constructor makes for propagated errors, and returns its
    /// result.
    /// </summary>
    public bool MarkPropagated() => errorPropagation.TrySet();

    /// <summary>
    /// The exact type check keeps an instance of a derived type from equalling a base instance with
    /// the same parts.
    /// </summary>
    public override bool Equals(object obj) =>
        !(obj is null) && (ReferenceEquals(this, obj)
                           || (obj.GetType() == GetType() && Equals((Tls13Error)obj)));

    /// <summary>
    /// Combines the flag, alert, exception and message hashes in that order, multiplying by 397
    /// between steps; unchecked lets the arithmetic wrap instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var isPropagated = IsErrorPropagated;
            var hash = isPropagated.GetHashCode();
            hash = (hash * 397) ^ (Alert == null ? 0 : Alert.GetHashCode());
            hash = (hash * 397) ^ (Exception == null ? 0 : Exception.GetHashCode());
            hash = (hash * 397) ^ (Message is null ? 0 : Message.GetHashCode());
            return hash;
        }
    }

    /// <summary>
    /// The exception is shown by its Message, or "&lt;None&gt;" when absent.
    /// </summary>
    public override string ToString() =>
        string.Format(
            format: "Alert: {0}, Exception: {1}, IsErrorPropagated: {2} Message:{3}",
            args: new object[]
            {
                Alert, Exception.Match(arg => arg.Message, () => "<None>"), IsErrorPropagated, Message
            });

    public static implicit operator Tls13Error(TlsAlert alert) => new Tls13Error(alert);

    /// <summary>
    /// Any exception converts to a fatal InternalError wrapping it.
    /// </summary>
    public static implicit operator Tls13Error(System.Exception exception) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.InternalError), (Maybe<System.Exception>)exception);

    public static Tls13Error InternalErrorFromException(Maybe<System.Exception> exception) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.InternalError), exception);

    /// <summary>
    /// The parameterless factories forward to their WithMessage forms with an empty message.
    /// </summary>
    public static Tls13Error IllegalParameter() => IllegalParameterWithMessage(message: string.Empty);

    public static Tls13Error UnexpectedMessage() => UnexpectedMessageWithMessage(message: string.Empty);

    public static Tls13Error UnsupportedExtension() => UnsupportedExtensionWithMessage(message: string.Empty);

    public static Tls13Error DecryptError() => DecryptErrorWithMessage(message: string.Empty);

    public static Tls13Error DecryptErrorWithMessage(string message) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.DecryptError), Maybe<System.Exception>.None, message);

    public static Tls13Error BadCertificate() => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.BadCertificate), Maybe<System.Exception>.None);

    public static Tls13Error BadRecordMacFromException(Maybe<System.Exception> exception) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.BadRecordMac), exception);

    public static Tls13Error BadRecordMac() => BadRecordMacFromException(Maybe<System.Exception>.None);

    /// <summary>
    /// Builds a fatal alert of any kind, with no exception and an empty message.
    /// </summary>
    public static Tls13Error FromDescription(MessageKind description) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, description), Maybe<System.Exception>.None);

    public static Tls13Error IllegalParameterWithMessage(string message) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.IllegalParameter), message);

    internal static Tls13Error UnexpectedMessageWithMessage(string message) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.UnexpectedMessage), Maybe<System.Exception>.None, message);

    public static Tls13Error UnsupportedExtensionWithMessage(string message) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.UnsupportedExtension), Maybe<System.Exception>.None, message);

    public static Tls13Error RecordOverflow() => RecordOverflowWithMessage(message: string.Empty);

    public static Tls13Error RecordOverflowWithMessage(string message) => new Tls13Error(new TlsAlert(StatusCode2.Fatal, MessageKind.RecordOverflow), message);
}
