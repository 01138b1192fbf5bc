/*
 * Validates a TLS 1.3 CertificateRequest and, when one was received, builds the client's reply as
 * handshake steps. Each Check method tests one rule on the request's extensions or context and
 * returns an IllegalParameter error or Unit.Default. BuildCertificateMessages asks the validator
 * for a client chain and appends a Certificate step. It then serializes that step and processes it
 * through the connection state, updates the transcript, and appends a CertificateVerify step
 * signed over the transcript digest. BuildCertificateVerifyMessages signs the digest with the
 * client secret into a Finished step. On success the builders add to the caller's steps list and
 * hand that same list back.
 */
using System.Collections.Generic;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Certificates;

/// <summary>
/// Holds no state: the builders change only the steps list and the transcript hash passed to them,
/// so callers must pass the same instances through the whole exchange.
/// </summary>
internal static class CertificateMessageChecks
{
    #region certificate request message

    public const string EmptyContextRequiredMessage = "Certificate request context should have zero length.";
    public const string NonEmptyContextRequiredMessage = "Certificate request context cannot be empty.";
    /// <summary>
    /// The fixed text of each error is appended to a method-specific prefix in the check that uses
    /// it.
    /// </summary>
    private const string SignatureAlgorithmsRequiredMessage = "Required one SignatureAlgorithms extension.";
    private const string AuthoritiesCountMessage =
        "CertificateAuthorities extension - invalid number of extensions (expected 0 or 1).";

    /// <summary>
    /// Passes with zero or one CertificateAuthorities extension; two or more give IllegalParameter.
    /// This matters because BuildCertificateChain reads the extension with SingleOrDefault, which
    /// throws on two or more, so running this check first turns that case into an error result
    /// instead of an exception.
    /// </summary>
    public static Tls13Result<Unit> CheckCertificateAuthorities(CertificateRequestMessage msg)
    {
        var certificateAuthorityExtensions = msg.GetExtensions(ExtensionType.CertificateAuthorities);
        if (certificateAuthorityExtensions.Count() is > 1 and var numExt)
            return Tls13Error.IllegalParameterWithMessage(
                "AuthMessagesCommonLogic/checkCertificateAuthorities - " + AuthoritiesCountMessage);

        return Unit.Default;
    }

    /// <summary>
    /// Requires exactly one SignatureAlgorithms extension; a count of 0 or 2 both match "not 1" and
    /// fail. AppendCertificateVerifyMessage later reads the extension with Single(), which throws
    /// on any other count, so this check has to pass before that method runs.
    /// </summary>
    public static Tls13Result<Unit> CheckSignatureAlgorithmsExtension(CertificateRequestMessage msg)
    {
        var signatureAlgorithmsExtensions = msg.GetExtensions(ExtensionType.SignatureAlgorithms);
        if (signatureAlgorithmsExtensions.Count() is var numExtensions and not 1)
            return Tls13Error.IllegalParameterWithMessage(
                "AuthMessagesCommonLogic/checkSignatureAlgorithmsExtension - " + SignatureAlgorithmsRequiredMessage);

        return Unit.Default;
    }

    /// <summary>
    /// Rejects any request context longer than zero bytes, so an empty context is the only one
    /// accepted.
    /// </summary>
    public static Tls13Result<Unit> CheckIsEmptyCertificateRequestContext(CertificateRequestMessage msg)
    {
        if (msg.RequestContext.Count > 0)
            return Tls13Error.IllegalParameterWithMessage(
                "AuthMessagesCommonLogic/CheckIsEmptyCertificateRequestContext - " + EmptyContextRequiredMessage);

        return Unit.Default;
    }

    /// <summary>
    /// The mirror of the empty check: a context of length 0 fails, and any length of 1 or more
    /// passes.
    /// </summary>
    public static Tls13Result<Unit> CheckIsNonEmptyCertificateRequestContext(
        CertificateRequestMessage msg)
    {
        bool hasCorrectContext = msg.RequestContext.Count != 0;
        if (!hasCorrectContext)
            return Tls13Error.IllegalParameterWithMessage(
                "AuthMessagesCommonLogic/CheckIsNonEmptyCertificateRequestContext - " + NonEmptyContextRequiredMessage);

        return Unit.Default;
    }

    /// <summary>
    /// Runs the client side of certificate authentication in a fixed order: Certificate step, then
    /// processing, then transcript update, then CertificateVerify. That order means the digest
    /// signed for CertificateVerify already covers the Certificate message when the request has a
    /// context.
    /// </summary>
    public static Tls13Result<List<HandshakeStep>> BuildCertificateMessages(
        Maybe<CertificateRequestMessage> requestOption, CipherSuiteDescriptor suite, List<HandshakeStep> steps,
        ICertificateValidator validator, IHashContext transcriptHash, HandshakeConnectionStateBase state)
    {
        // Without a CertificateRequest there is nothing to answer, so the list goes back unchanged
        // and no state is touched.
        if (!requestOption.HasValue)
        {
            return steps;
        }

        var msg = requestOption.Value;

        // When the validator offers no chain, the entries fall back to an empty segment. An empty
        // Certificate message is still sent, and AppendCertificateVerifyMessage then skips
        // CertificateVerify.
        var certificateChain = BuildCertificateChain(validator, msg);
        var certificateEntries = certificateChain.Match<ByteSegment<CertificateEntry>>(
            chain => validator.SelectChainEntries(chain, CertificateCheckResult.Valid),
            () => ByteSegment<CertificateEntry>.Empty);
        // The reply echoes the request's context bytes unchanged, whatever their length.
        var certificateMessage = new CertificateMessage(msg.RequestContext, certificateEntries);
        steps.Add(new HandshakeStep(certificateMessage, suite));

        // The serialized message is fed to the connection state's ProcessHandshakeMessage. The
        // message and its Unit result are paired for the next stage.
        var processed = ObservableExtensions.SelectManyWithResult(
            state.SerializeMessage(certificateMessage),
            message => state.ProcessHandshakeMessage(message),
            (message, unit) => new CertificateMessagePair<HandshakeMessage, Unit>(message, unit));

        // The transcript is updated only after processing. This keeps the request and Certificate
        // bytes in the hash before the digest is read for signing.
        var hashed = ObservableExtensions.SelectManyWithResult(
            processed,
            pair => AppendCertificateTranscript(transcriptHash, msg, certificateMessage),
            (pair, unit) => new MessagesHashedPair<CertificateMessagePair<HandshakeMessage, Unit>, Unit>(pair, unit));

        // The result selector discards the pair and returns the verify stage's result, which is
        // the steps list.
        return ObservableExtensions.SelectManyWithResult(
            hashed,
            pair => AppendCertificateVerifyMessage(steps, msg, validator, certificateChain, suite, transcriptHash, state),
            (pair, result) => result);
    }

    public static Maybe<CertificateChain> BuildCertificateChain(ICertificateValidator validator,
        CertificateRequestMessage msg)
    {
        // SingleOrDefault gives null when the extension is absent and throws when there are two or
        // more.
        var certAuthoritiesExtension = msg.GetExtensions(ExtensionType.CertificateAuthorities)
            .SingleOrDefault();
        // An absent extension becomes an empty authority segment, so the validator always receives
        // a segment and never null.
        ByteSegment<DistinguishedName> certificateAuthorities =
            certAuthoritiesExtension is null
                ? ByteSegment<DistinguishedName>.Empty
                : certAuthoritiesExtension.As<AuthoritiesExtension>().Authorities;

        CertificateChain certificateChain =
            validator.SelectClientCertificate(certificateAuthorities, VerificationMode.Client);
        return certificateChain;
    }

    private static Tls13Result<Unit> AppendCertificateTranscript(IHashContext transcriptHash,
        CertificateRequestMessage msg, CertificateMessage certificateMessage)
    {
        // The hash gains the request's encoding first and then the Certificate's; swapping them
        // would change the digest. Without a request context the transcript is left as it is.
        if (msg.HasRequestContext())
        {
            transcriptHash.Update(msg.Encoded);
            transcriptHash.Update(certificateMessage.Encoded);
        }

        return Unit.Default;
    }

    /// <summary>
    /// Signs the current transcript digest into a Finished message, adds it as a step carrying
    /// isLast, and returns the same steps list. suite.Kdf supplies the traffic secrets used for
    /// signing.
    /// </summary>
    public static Tls13Result<List<HandshakeStep>> BuildCertificateVerifyMessages(List<HandshakeStep> steps,
        ISignatureVerifier signer, CipherSuiteDescriptor suite, bool isLast, IHashContext transcriptHash,
        HandshakeConnectionStateBase state)
    {
        var finishedMessage = BuildFinishedMessage(suite.Kdf, signer, transcriptHash, state);

        var added = ObservableExtensions.Select(
            finishedMessage,
            message => new FinishedKeyPair<FinishedMessage, HandshakeStep>(message,
                AddFinishedStep(message, suite, steps, isLast)));

        return ObservableExtensions.Select(added, pair => steps);
    }

    private static Tls13Result<List<HandshakeStep>> AppendCertificateVerifyMessage(List<HandshakeStep> steps,
        CertificateRequestMessage msg, ICertificateValidator validator, Maybe<CertificateChain> certificateChain,
        Maybe<CipherSuiteDescriptor> suite, IHashContext transcriptHash, HandshakeConnectionStateBase state)
    {
        // No chain means an empty Certificate was sent, so there is nothing to sign and no
        // CertificateVerify is added.
        if (!certificateChain.HasValue)
        {
            return steps;
        }

        var signatureAlgorithms = msg.GetExtensions(ExtensionType.SignatureAlgorithms).Single()
            .As<SignatureAlgorithmsExtension>();
        // Reads the ClientHello from the connection state; .Value assumes exactly that message is
        // present.
        var clientHello = state.GetSingleMessageOfType<ClientStartHandshakeMessage>().Value;

        var clientSignatureAlgs = clientHello.Settings.SignatureAlgorithms;
        var msgSignatureAlgs = signatureAlgorithms.SupportedSchemes;
        // Intersect keeps the request's order and drops duplicates. For example, a request listing
        // [A, B, C] and a client listing [C, A] give [A, C].
        var signAlgInterSection = msgSignatureAlgs.Intersect(clientSignatureAlgs);

        // The digest read here includes the Certificate message when the request had a context,
        // because the transcript stage ran first.
        var signature = validator.CreateSignature(certificateChain.Value.LeafCertificate,
            signAlgInterSection, transcriptHash.Digest, state.Verification);

        var certificateVerifyMessage =
            new CertificateVerifyMessage(signature.SignatureAlgorithm, signature.Data);
        steps.Add(new HandshakeStep(certificateVerifyMessage, suite));

        var processed = ObservableExtensions.SelectManyWithResult(
            state.SerializeMessage(certificateVerifyMessage),
            message => state.ProcessHandshakeMessage(message),
            (message, unit) => new CertificateVerifyPair<HandshakeMessage, Unit>(message, unit));

        // The CertificateVerify bytes go into the transcript only after the message is processed,
        // and the final selector returns the steps list.
        return ObservableExtensions.SelectManyWithResult(
            processed,
            pair => AppendVerifyTranscript(transcriptHash, msg, certificateVerifyMessage),
            (pair, unit) => steps);
    }

    private static Tls13Result<Unit> AppendVerifyTranscript(IHashContext transcriptHash,
        CertificateRequestMessage msg, CertificateVerifyMessage certificateVerifyMessage)
    {
        // The request and Certificate are already hashed by AppendCertificateTranscript, so only
        // the CertificateVerify encoding is added here.
        if (msg.HasRequestContext())
        {
            transcriptHash.Update(certificateVerifyMessage.Encoded);
        }

        return Unit.Default;
    }

    private static Tls13Result<FinishedMessage> BuildFinishedMessage(TrafficSecrets secrets,
        ISignatureVerifier signer, IHashContext transcriptHash, HandshakeConnectionStateBase state)
    {
        var messagesHash = transcriptHash.Digest;
        // The verify data is computed from the client secret, the current digest and the
        // transcript's hash algorithm, so the transcript has to be complete before this call.
        var verifyData = signer.Sign(secrets.ClientSecret, messagesHash, transcriptHash.Algorithm);

        var finishedMessage = new FinishedMessage(verifyData);

        // The message is serialized and processed through the connection state, and the same
        // FinishedMessage instance is the value returned.
        return ObservableExtensions.SelectManyWithResult(
            state.SerializeMessage(finishedMessage),
            message => state.ProcessHandshakeMessage(finishedMessage),
            (message, unit) => finishedMessage);
    }

    private static HandshakeStep AddFinishedStep(FinishedMessage finishedMessage, CipherSuiteDescriptor suite,
        ICollection<HandshakeStep> steps, bool isLast)
    {
        // isLast is stored on the step itself; the rest of the list is not examined.
        var step = new HandshakeStep(finishedMessage, suite, isLast);
        steps.Add(step);
        return step;
    }

    #endregion
}
