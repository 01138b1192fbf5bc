/// <summary>
/// Holds the outcome of one parse step: an optional header, an optional typed message, and the
/// bytes left over. The message constructor derives Message from the message's own Header, so both
/// are set or both are None. The header-only constructor leaves TypedMessage as None, which is how
/// a header seen without a parsed body is reported. A null Maybe passed to either constructor is
/// replaced by None.
/// </summary>
internal class DeserializationResult<B>
    where B : HandshakeMessage
{
    private Maybe<HandshakeHeader> message;
    private Maybe<B> typedMessage;
    private ByteSegment<byte> body;

    public DeserializationResult(Maybe<B> value, ByteSegment<byte> remainder)
    {
        var result = value;
        if (result == null)
            result = Maybe<B>.None;

        value = result;
        TypedMessage = value;
        Message = MaybeExtensions.Map<B, HandshakeHeader>(value, GetHeader);
        Body = remainder;
    }

    public DeserializationResult(Maybe<HandshakeHeader> header, ByteSegment<byte> remainder)
    {
        var result = header;
        if (result == null)
            result = Maybe<HandshakeHeader>.None;

        header = result;
        Message = header;
        TypedMessage = Maybe<B>.None;
        Body = remainder;
    }

    public Maybe<HandshakeHeader> Message
    {
        get => message;
        private set => message = value;
    }

    public Maybe<B> TypedMessage
    {
        get => typedMessage;
        private set => typedMessage = value;
    }

    public ByteSegment<byte> Body
    {
        get => body;
        private set => body = value;
    }

    private static HandshakeHeader GetHeader(B value)
    {
        return value.Header;
    }
}
