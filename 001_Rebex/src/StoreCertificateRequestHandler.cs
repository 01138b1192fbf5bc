/*
 * Answers a TLS client certificate request from a fixed set of certificates copied at
 * construction, falling back to another handler when none fits.
 */
using System.Collections;
using System.Collections.Generic;
using Rebex.Net;
using Rebex.Security.Certificates;

internal class StoreCertificateRequestHandler : ICertificateRequestHandler
{
	private readonly ICollection certificates;

	private readonly ICertificateRequestHandler fallbackHandler;

	public StoreCertificateRequestHandler(CertificateCollection certificates, ICertificateRequestHandler fallbackHandler)
	{
		this.certificates = new List<Certificate>(certificates);
		this.fallbackHandler = fallbackHandler;
	}

	public CertificateChain Request(TlsSocket socket, DistinguishedName[] issuers)
	{
		CertificateFindOptions options = CertificateFindOptions.HasPrivateKey | CertificateFindOptions.IsTimeValid | CertificateFindOptions.ClientAuthentication | CertificateFindOptions.IncludeSubordinateAuthorities;
		using (CertificateStore certificateStore = new CertificateStore(certificates))
		{
			Certificate[] source;
			// When the server names issuers the search is limited to them; otherwise any
			// certificate meeting the option flags qualifies.
			if (issuers != null && issuers.Length > 0)
			{
				source = certificateStore.FindCertificates(issuers, options);
			}
			else
			{
				source = certificateStore.FindCertificates(options);
			}
			if (source != null && source.Length > 0)
			{
				// Only the first match is used, and the store is disposed before the fallback
				// handler is asked.
				CertificateChain result = CertificateChain.BuildFrom(source[0]);
				return result;
			}
		}
		return fallbackHandler.Request(socket, issuers);
	}
}
