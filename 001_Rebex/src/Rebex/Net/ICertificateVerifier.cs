/*
 * Returns a TlsCertificateAcceptance for a TlsSocket, given a common name and a certificate chain.
 */
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	public interface ICertificateVerifier
	{
		TlsCertificateAcceptance Verify(TlsSocket socket, string commonName, CertificateChain certificateChain);
	}
}
