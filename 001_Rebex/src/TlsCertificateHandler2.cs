/*
 * Routes certificate decisions to the settings in TlsParameters. Client-certificate selection goes
 * to the certificate request handler and server-chain checks go to the certificate verifier; both
 * receive the owning TlsSocket.
 */
using System;
using System.Net.Security;
using Rebex.Security.Certificates;
using Rebex.Net;
using Rebex.Security.Cryptography;

internal class TlsCertificateHandler2 : TlsCertificateHandler
{
	readonly TlsSocket socket;
	readonly TlsParameters parameters;
	public TlsCertificateHandler2(TlsSocket socket, TlsParameters parameters)
	{
		if (socket == null)
			throw new System.ArgumentNullException("socket");
		if (parameters == null)
			throw new System.ArgumentNullException("parameters");
		this.socket = socket;
		this.parameters = parameters;
	}
	public override CertificateChain SelectClientCertificate(ByteSegment<DistinguishedName> issuers, VerificationMode mode)
	{
		// The issuer segment is copied into an array for the request handler.
		return parameters.CertificateRequestHandler.Request(socket, issuers.ToArray());
	}
	public override TlsCertificateAcceptance AcceptServerChain(CertificateChain chain, ServerName2 serverName)
	{
		EnsureNotDisposed();
		// An unset server name is passed as an empty string rather than null.
		string commonName = serverName.IsSet ? (string)serverName : string.Empty;
		return parameters.CertificateVerifier.Verify(socket, commonName, chain);
	}
}
