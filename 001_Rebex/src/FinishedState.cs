/*
 * Handles the server's certificate request message and then hands off to the next state from the
 * session table. The request context, the signature algorithms extension and the certificate
 * authorities are checked in turn, and only then is the message processed. The next state is
 * attached with Profile6.
 */
using System.Linq;
using Rebex.Net;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

internal class FinishedState : ServerHelloState
{
    public FinishedState(ISessionTable sessionTable, CipherSuite cipherSuite, HandshakeConnectionStateBase previousState)
        : base(sessionTable, previousState, cipherSuite, CertificateProfile.Profile5)
    {
    }

    protected override Tls13Result<StateTransition> BuildResult(CertificateRequestMessage message)
    {
        // The context check runs first, and its result feeds the signature algorithms check.
        var checks = ObservableExtensions.SelectManyWithResult(CertificateMessageChecks.CheckIsEmptyCertificateRequestContext(message), unit => CertificateMessageChecks.CheckSignatureAlgorithmsExtension(message), (first, second) => new RequestContextSignatureResultPair<Unit, Unit>(first, second));
        var authorities = ObservableExtensions.SelectManyWithResult(checks, pair => CertificateMessageChecks.CheckCertificateAuthorities(message), (pair, unit) => new CertificateAuthoritiesResultPair<RequestContextSignatureResultPair<Unit, Unit>, Unit>(pair, unit));
        var stored = ObservableExtensions.SelectManyWithResult(authorities, pair => ProcessHandshakeMessage(message), (pair, unit) => new StoreResultPair<CertificateAuthoritiesResultPair<RequestContextSignatureResultPair<Unit, Unit>, Unit>, Unit>(pair, unit));

        // Unlike the client hello transition, this one carries only the next state and no
        // serialized bytes.
        var certificateState = ObservableExtensions.Select(stored, pair => new CertificateStatePair<StoreResultPair<CertificateAuthoritiesResultPair<RequestContextSignatureResultPair<Unit, Unit>, Unit>, Unit>, IMessageTree>(pair, StateFactory.AttachSession(this, CertificateProfile.Profile6)));
        return ObservableExtensions.Select(certificateState, pair => new StateTransition(pair.CertificateState));
    }
}
