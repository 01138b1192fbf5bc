/*
 * How a server's certificate is checked during a secure-transport handshake: accept every
 * certificate, or verify the chain with a verifier (by default the platform's trusted roots), with
 * some checks skipped and key usage checked strictly or not; and the TLS versions a connection may use.
 */
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	/// <summary>
	/// Settings of the server certificate check.
	/// </summary>
	public class SslSettings
	{
		private bool acceptAllCertificates;
		private ValidationOptions validationOptions;
		private ICertificateVerifier verifier = CertificateVerifier.Default;
		private bool strictKeyUsageValidation;
		private TlsVersion allowedVersions = TlsVersion.TLS12 | TlsVersion.TLS13;

		public TlsVersion SslAllowedVersions
		{
			get { return allowedVersions; }
			set { allowedVersions = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether every server certificate is accepted unchecked.
		/// </summary>
		public bool SslAcceptAllCertificates
		{
			get { return acceptAllCertificates; }
			set { acceptAllCertificates = value; }
		}

		/// <summary>
		/// Gets or sets the checks the default verifier skips.
		/// </summary>
		public ValidationOptions SslServerCertificateValidationOptions
		{
			get { return validationOptions; }
			set { validationOptions = value; }
		}

		/// <summary>
		/// Gets or sets the verifier of server certificates; <see cref="CertificateVerifier.Default"/> by default.
		/// </summary>
		public ICertificateVerifier SslServerCertificateVerifier
		{
			get { return verifier; }
			set { verifier = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the default verifier requires the key usage of
		/// the server certificate to allow digital signatures.
		/// </summary>
		public bool SslStrictKeyUsageValidation
		{
			get { return strictKeyUsageValidation; }
			set { strictKeyUsageValidation = value; }
		}
	}
}
