/// <summary>
/// Exception for a receive channel that was closed. It carries no TLS alert and reports
/// ErrorCategory.None; the parameterless form uses the fixed "read 0 bytes" message.
/// </summary>
internal class ChannelClosedException : Tls13Exception
{
    public ChannelClosedException()
        : base("Receive channel closed (read 0 bytes).", Maybe<TlsAlert>.None)

    {
    }

    public ChannelClosedException(string message)
        : base(message, Maybe<TlsAlert>.None)
    {
    }

    public ChannelClosedException(string message, System.Exception innerException)
        : base(message, innerException, Maybe<TlsAlert>.None)
    {
    }

    protected ChannelClosedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }

    public override ErrorCategory Severity => ErrorCategory.None;
}
