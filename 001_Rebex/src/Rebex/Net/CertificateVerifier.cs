/*
 * The default check of a server's certificate chain: the chain must lead to a root that the
 * platform's certificate store trusts (X509Chain), the leaf must be within its validity period,
 * its names (DNS subject alternative names, else the common name) must match the server name, and
 * its extended key usage, when present, must allow server authentication (with strict key-usage
 * checking also its key usage must allow digital signatures). ValidationOptions skip some checks.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	/// <summary>
	/// Verifies server certificate chains.
	/// </summary>
	public class CertificateVerifier : ICertificateVerifier
	{
		private const string ServerAuthenticationOid = "1.3.6.1.5.5.7.3.1";
		private const string AnyExtendedKeyUsageOid = "2.5.29.37.0";

		private static readonly CertificateVerifier defaultVerifier = new CertificateVerifier();

		/// <summary>
		/// Gets the default verifier, which uses the platform's trusted root certificates.
		/// </summary>
		public static CertificateVerifier Default
		{
			get { return defaultVerifier; }
		}

		/// <summary>
		/// Verifies the chain against the server name.
		/// </summary>
		public virtual TlsCertificateAcceptance Verify(TlsSocket socket, string commonName, CertificateChain certificateChain)
		{
			return VerifyChain(socket, commonName, certificateChain, ValidationOptions.None, false);
		}

		internal static TlsCertificateAcceptance VerifyChain(TlsSocket socket, string commonName, CertificateChain certificateChain, ValidationOptions options, bool strictKeyUsage)
		{
			if (certificateChain == null || certificateChain.LeafCertificate == null)
				return TlsCertificateAcceptance.Bad;

			Certificate leaf = certificateChain.LeafCertificate;

			TlsCertificateAcceptance trust = CheckTrust(certificateChain, options);
			if (trust != TlsCertificateAcceptance.Accept)
				return trust;

			if ((options & ValidationOptions.IgnoreTimeNotValid) == 0)
			{
				DateTime now = DateTime.Now;
				if (now < leaf.GetEffectiveDate() || now > leaf.GetExpirationDate())
					return TlsCertificateAcceptance.Expired;
			}

			if ((options & ValidationOptions.IgnoreCnNotMatch) == 0 && !MatchesServerName(leaf, commonName))
				return TlsCertificateAcceptance.Bad;

			if ((options & ValidationOptions.IgnoreWrongUsage) == 0 && !AllowsServerUsage(leaf, strictKeyUsage))
				return TlsCertificateAcceptance.Bad;

			return TlsCertificateAcceptance.Accept;
		}

		private static TlsCertificateAcceptance CheckTrust(CertificateChain certificateChain, ValidationOptions options)
		{
			using (X509Chain chain = new X509Chain())
			{
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				for (int i = 1; i < certificateChain.Count; i++)
					chain.ChainPolicy.ExtraStore.Add(certificateChain[i].PlatformCertificate);

				if (chain.Build(certificateChain.LeafCertificate.PlatformCertificate))
					return TlsCertificateAcceptance.Accept;

				TlsCertificateAcceptance result = TlsCertificateAcceptance.Accept;
				foreach (X509ChainStatus status in chain.ChainStatus)
				{
					switch (status.Status)
					{
						case X509ChainStatusFlags.NoError:
							break;
						case X509ChainStatusFlags.NotTimeValid:
						case X509ChainStatusFlags.NotTimeNested:
						case X509ChainStatusFlags.CtlNotTimeValid:
							if ((options & ValidationOptions.IgnoreTimeNotValid) == 0)
								return TlsCertificateAcceptance.Expired;
							break;
						case X509ChainStatusFlags.UntrustedRoot:
						case X509ChainStatusFlags.PartialChain:
							if ((options & ValidationOptions.AllowUnknownCa) == 0)
								result = TlsCertificateAcceptance.UnknownAuthority;
							break;
						case X509ChainStatusFlags.Revoked:
							return TlsCertificateAcceptance.Revoked;
						case X509ChainStatusFlags.RevocationStatusUnknown:
						case X509ChainStatusFlags.OfflineRevocation:
							break;
						case X509ChainStatusFlags.NotValidForUsage:
						case X509ChainStatusFlags.CtlNotValidForUsage:
							if ((options & ValidationOptions.IgnoreWrongUsage) == 0)
								return TlsCertificateAcceptance.Bad;
							break;
						default:
							return TlsCertificateAcceptance.Bad;
					}
				}
				return result;
			}
		}

		private static bool MatchesServerName(Certificate leaf, string serverName)
		{
			if (string.IsNullOrEmpty(serverName))
				return false;
			serverName = serverName.TrimEnd('.');

			string[] dnsNames = leaf.GetDnsNames();
			if (dnsNames.Length > 0)
			{
				foreach (string name in dnsNames)
				{
					if (MatchesName(name, serverName))
						return true;
				}
				return false;
			}

			string commonName = leaf.GetCommonName();
			return commonName != null && MatchesName(commonName, serverName);
		}

		/// <summary>
		/// Compares a certificate name with the server name, case-insensitively; a leading "*."
		/// stands for exactly one label.
		/// </summary>
		private static bool MatchesName(string pattern, string serverName)
		{
			pattern = pattern.TrimEnd('.');
			if (pattern.StartsWith("*.", StringComparison.Ordinal))
			{
				int dot = serverName.IndexOf('.');
				if (dot <= 0)
					return false;
				return string.Equals(pattern.Substring(2), serverName.Substring(dot + 1), StringComparison.OrdinalIgnoreCase);
			}
			return string.Equals(pattern, serverName, StringComparison.OrdinalIgnoreCase);
		}

		private static bool AllowsServerUsage(Certificate leaf, bool strictKeyUsage)
		{
			string[] extendedUsages = leaf.GetExtendedKeyUsage();
			if (extendedUsages != null && Array.IndexOf(extendedUsages, ServerAuthenticationOid) < 0 && Array.IndexOf(extendedUsages, AnyExtendedKeyUsageOid) < 0)
				return false;

			if (strictKeyUsage)
			{
				// bit 0 is digitalSignature
				bool[] usage = leaf.GetKeyUsage();
				if (usage != null && (usage.Length == 0 || !usage[0]))
					return false;
			}
			return true;
		}
	}
}
