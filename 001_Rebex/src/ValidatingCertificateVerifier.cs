/*
 * Decides whether a server certificate chain is accepted during a secure-transport handshake. It
 * tries, in order, a cache of the last accepted leaf, an accept-all setting, the owner's
 * validation event and finally a certificate verifier. Settings are read from the event owner on
 * every call, so changes to them apply to later handshakes, and only an Accept result updates the
 * cache.
 */
using System;
using Rebex.Net;
using Rebex.Security.Certificates;

internal class ValidatingCertificateVerifier : ICertificateVerifier
{
    readonly IValidatingCertificateEvent eventOwner;
    readonly ICertificateVerifier certVerifier;

    public ValidatingCertificateVerifier(IValidatingCertificateEvent eventOwner, ICertificateVerifier certVerifier)
    {
        this.eventOwner = eventOwner;
        this.certVerifier = certVerifier;
    }

    /// <summary>
    /// Hex text of the last accepted leaf certificate; a matching leaf is accepted again without
    /// consulting the settings, the event or any verifier.
    /// </summary>
    string cachedLeafCertificate;

    public TlsCertificateAcceptance Verify(TlsSocket socket, string commonName, CertificateChain certificateChain)
    {
        // reuse last accepted certificate
        string certificateData = BitConverter.ToString(certificateChain.LeafCertificate.GetRawCertData());
        if (cachedLeafCertificate != null && cachedLeafCertificate == certificateData)
            return TlsCertificateAcceptance.Accept;

        // decide
        TlsCertificateAcceptance? result = null;
        SslSettings sp = eventOwner.Settings;
        ValidationOptions options = sp.SslServerCertificateValidationOptions;

        // owner-specific certificate validation event
        if (sp.SslAcceptAllCertificates)
            result = TlsCertificateAcceptance.Accept;
        else if (eventOwner.HasValidatingCertificate)
        {
                var args = new ValidationEventArgs(socket, commonName, certificateChain, options);
                eventOwner.CallValidatingCertificateEvent(args);
                // The handler may leave the result null, and in that case the verifier below
                // decides.
                result = args.ValidationResult;
        }

        // certificate verifier
        if (result == null)
        {
            // A verifier given to the constructor takes precedence over the one in the settings.
            ICertificateVerifier verifier = this.certVerifier ?? sp.SslServerCertificateVerifier;
            // For the default verifier the static chain check is called instead, so the settings'
            // validation options and key-usage strictness apply.
            if (verifier == CertificateVerifier.Default)
                result = CertificateVerifier.VerifyChain(socket, commonName, certificateChain, options, sp.SslStrictKeyUsageValidation);
            else
                result = verifier.Verify(socket, commonName, certificateChain);
        }

        // A rejection returns without touching the cache, so a previously accepted leaf stays
        // remembered.
        if (result != TlsCertificateAcceptance.Accept)
        {
            return result.Value;
        }

        // cache last accepted certificate
        cachedLeafCertificate = certificateData;
        return result.Value;
    }

    private class ValidationEventArgs : SslCertificateValidationEventArgs
    {
        public TlsCertificateAcceptance? ValidationResult => Result;

        public ValidationEventArgs(TlsSocket socket, string commonName, CertificateChain certificateChain, ValidationOptions options)
            : base(socket, commonName, certificateChain)
        {
            Options = options;
        }
    }
}
