/// <summary>
/// A concrete Tls13Exception that adds nothing of its own. Each constructor passes its arguments
/// unchanged to the matching base constructor, so callers can raise a plain TLS 1.3 exception with
/// or without an alert, a message and an inner exception.
/// </summary>
internal class Tls13Exception2 : Tls13Exception
{
    public Tls13Exception2()
    {
    }

    public Tls13Exception2(Maybe<TlsAlert> alert)
        : base(alert)
    {
    }

    public Tls13Exception2(string message)
        : base(message)
    {
    }

    public Tls13Exception2(string message, Maybe<TlsAlert> alert)
        : base(message, alert)
    {
    }

    public Tls13Exception2(string message, System.Exception innerException, Maybe<TlsAlert> alert)
        : base(message, innerException, alert)
    {
    }

    public Tls13Exception2(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }

    protected Tls13Exception2(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }
}
