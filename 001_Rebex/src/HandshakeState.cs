/// <summary>
/// Holds the first type-1 message and the first ServerHello seen by HandshakeMessageHandlers; both
/// stay empty until observed.
/// </summary>
internal class HandshakeState
{
    public Maybe<ClientHelloMessage> ServerHello { get; set; }

    public Maybe<ServerHelloMessage> ServerCertificate { get; set; }

    public HandshakeState()
    {
        ServerHello = Maybe<ClientHelloMessage>.None;
        ServerCertificate = Maybe<ServerHelloMessage>.None;
    }
}
