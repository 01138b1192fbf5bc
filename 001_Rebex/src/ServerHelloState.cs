/*
 * Processes the server's certificate message and moves to the next state, attached with Profile7,
 * so that the certificate verify message can follow. Its profile defaults to Profile6.
 */
using System.Linq;
using System.Security.Cryptography;
using Rebex.Net;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

internal class ServerHelloState : HandshakeConnectionStateBase
{
    /// <summary>
    /// Subclasses can pass their own profile, and the base constructor takes the cipher suite
    /// before the previous state.
    /// </summary>
    public ServerHelloState(ISessionTable sessionTable, HandshakeConnectionStateBase previousState, CipherSuite cipherSuite, CertificateProfile profile = CertificateProfile.Profile6) : base(sessionTable, cipherSuite, previousState, profile) { }

    protected override Tls13Result<StateTransition> BuildResult(CertificateMessage message)
    {
        var stored = ObservableExtensions.Select(ProcessHandshakeMessage(message), unit => new StoreResultVerifyStatePair<Unit, IMessageTree>(unit, StateFactory.AttachSession(this, CertificateProfile.Profile7)));
        return ObservableExtensions.Select(stored, pair => new StateTransition(pair.WaitForCertificateVerifyState));
    }
}
