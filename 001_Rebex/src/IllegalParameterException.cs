/// <summary>
/// Exception for a protocol parameter that is not allowed. Every non-serialization constructor
/// attaches the same cached fatal IllegalParameter alert, and the severity is
/// ErrorCategory.Protocol.
/// </summary>
internal class IllegalParameterException : Tls13Exception
{
    private static readonly Maybe<TlsAlert> DefaultAlert = (Maybe<TlsAlert>)new TlsAlert(StatusCode2.Fatal, MessageKind.IllegalParameter);

    public IllegalParameterException()
        : base(GetAlert())

    {
    }

    public IllegalParameterException(string message)
        : base(message, GetAlert())
    {
    }

    public IllegalParameterException(string message, System.Exception innerException)
        : base(message, innerException, GetAlert())
    {
    }

    protected IllegalParameterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)

    {
    }

    /// <summary>
    /// Protocol severity separates this failure from decode errors, which report
    /// ErrorCategory.Decode.
    /// </summary>
    public override ErrorCategory Severity => ErrorCategory.Protocol;

    private static Maybe<TlsAlert> GetAlert() => DefaultAlert;
}
