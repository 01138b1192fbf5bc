/*
 * Checks the server's certificate chain and its signature over the handshake transcript when the
 * certificate verify message arrives, then moves on to the next state. The chain is built from the
 * certificate message stored earlier. It is accepted against the server name from the start
 * settings, and the leaf certificate's signature is then checked against the current transcript
 * digest. The accepted chain travels in the transition.
 */
using Rebex;
using Rebex.Net;
using Rebex.Security.Certificates;

internal class ServerCertificateState : HandshakeConnectionStateBase
{
    readonly ICertificateValidator certificateValidator;

    public ServerCertificateState(ISessionTable stateFactory, HandshakeConnectionStateBase previousState, CipherSuite serializer, ICertificateValidator certificateValidator)
        : base(stateFactory, serializer, previousState, CertificateProfile.Profile7)
    {
        this.certificateValidator = certificateValidator;
    }

    protected override Tls13Result<StateTransition> BuildResult(CertificateVerifyMessage message)
    {
        var stored = ObservableExtensions.SelectManyWithResult(VerifyServerCertificate(message), chain => ProcessHandshakeMessage(message), (chain, unit) => new CertificateStoreResultPair<CertificateChain, Unit>(chain, unit));
        var waiting = ObservableExtensions.Select(stored, pair => new WaitFinishedStatePair<CertificateStoreResultPair<CertificateChain, Unit>, IMessageTree>(pair, StateFactory.AttachSession(this, CertificateProfile.Profile4)));
        // The chain is passed on as a Maybe, so the following state can use the server's
        // certificate.
        return ObservableExtensions.Select(waiting, pair => new StateTransition(pair.WaitFinishedState, (Maybe<CertificateChain>)pair.Context.Certificate));
    }

    private Tls13Result<CertificateChain> VerifyServerCertificate(CertificateVerifyMessage message)
    {
        // Both messages are looked up among those stored earlier in this handshake, and their
        // Value is read directly.
        var certificateMessage = GetSingleMessageOfType<CertificateMessage>().Value;
        var startMessage = GetSingleMessageOfType<ClientStartHandshakeMessage>().Value;
        var settings = startMessage.Settings;

        ICertificateValidator validator = ApplyExtensionPolicy(certificateValidator);
        CertificateChain chain = certificateValidator.ToCertificateChain(certificateMessage.CertificateEntries);
        // Logging is skipped when the chain has no leaf certificate.
        if (chain.LeafCertificate != null) { LogHelper.Write(Logger, LogLevel.Info, "TLS", "Verifying server certificate ('{0}').", new object[] { chain.LeafCertificate.GetSubjectName() }); }

        // The transcript digest is read from HashService only after the chain is accepted, and it
        // is the data that the server signature must match.
        var accepted = ObservableExtensions.Select(AcceptServerCertificate(validator, chain, settings.ServerName), unit => new VerifyResultTranscriptHashPair<Unit, MessagesHash>(unit, HashService.Value.Digest));
        return ObservableExtensions.SelectManyWithResult(accepted, pair => VerifyServerSignature(chain, message, (ByteSegment<byte>)pair.TranscriptHash), (pair, unit) => chain);
    }

    private Tls13Result<Unit> AcceptServerCertificate(ICertificateValidator validator, CertificateChain chain, ServerName2 serverName)
    {
        var acceptance = validator.AcceptServerChain(chain, serverName);
        LogHelper.Write(Logger, LogLevel.Info, "TLS", "Certificate verification result: {0}.", new object[] { acceptance });
        // Any acceptance value other than Accepted becomes an error whose alert description is
        // mapped from that value.
        if (acceptance == Rebex.Net.TlsCertificateAcceptance.Accepted) { return Unit.Default; }
        return Tls13Error.FromDescription(TlsValueHelper.ToAlertDescription(acceptance));
    }

    private Tls13Result<Unit> VerifyServerSignature(CertificateChain chain, CertificateVerifyMessage message, ByteSegment<byte> transcriptHash)
    {
        Logger.Write(LogLevel.Info, "TLS", "Verifying server key exchange signature.");
        var isValid = certificateValidator.VerifySignature(chain.LeafCertificate, message.Signature, message.Algorithm, transcriptHash, VerificationMode.Client);
        // A failed signature check yields a decrypt error.
        if (isValid) { return Unit.Default; }
        else return Tls13Error.DecryptError();
    }
}
