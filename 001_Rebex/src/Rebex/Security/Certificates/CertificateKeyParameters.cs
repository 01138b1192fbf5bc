using System.Security.Cryptography.X509Certificates;

namespace Rebex.Security.Certificates
{
	/// <summary>Provides additional info required for private key bind.</summary>
	public class CertificateKeyParameters
	{
		/// <summary>The CertificateKeyParameters class constructor.</summary>
		public CertificateKeyParameters()
		{
		}
	}
}
