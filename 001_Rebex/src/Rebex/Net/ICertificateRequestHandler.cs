/*
 * Returns a CertificateChain for a TlsSocket, given an array of issuer DistinguishedNames.
 */
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	public interface ICertificateRequestHandler
	{
		CertificateChain Request(TlsSocket socket, DistinguishedName[] issuers);
	}
}
