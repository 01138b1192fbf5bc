/// <summary>
/// Handshake state built from a previous state with Profile9 that declares no message handling of
/// its own.
/// </summary>
internal class TlsServerHelloState : HandshakeConnectionStateBase
{
    public TlsServerHelloState(ISessionTable sessionTable, HandshakeConnectionStateBase previousState, CipherSuite cipherSuite)
        : base(sessionTable, cipherSuite, previousState, CertificateProfile.Profile9)
    {
    }
}
