/// <summary>
/// Exception for input that cannot be decoded. Every non-serialization constructor attaches the
/// same cached fatal DecodeError alert, and the severity is ErrorCategory.Decode.
/// </summary>
internal class DecodeErrorException : Tls13Exception
{
    private static readonly Maybe<TlsAlert> DefaultAlert = (Maybe<TlsAlert>)new TlsAlert(StatusCode2.Fatal, MessageKind.DecodeError);

    public DecodeErrorException()
        : base(GetAlert())

    {
    }

    public DecodeErrorException(string message)
        : base(message, GetAlert())
    {
    }

    public DecodeErrorException(string message, System.Exception innerException)
        : base(message, innerException, GetAlert())
    {
    }

    protected DecodeErrorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)

    {
    }

    public override ErrorCategory Severity => ErrorCategory.Decode;

    /// <summary>
    /// Returns the single static Maybe instance, so every such exception shares one alert object.
    /// </summary>
    private static Maybe<TlsAlert> GetAlert() => DefaultAlert;
}
