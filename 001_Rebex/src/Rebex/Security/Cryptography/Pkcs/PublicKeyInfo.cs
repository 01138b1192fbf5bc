/*
 * A subject public key (X.509 SubjectPublicKeyInfo), loaded from its DER encoding.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1;

namespace Rebex.Security.Cryptography.Pkcs
{
	/// <summary>
	/// A public key with its algorithm.
	/// </summary>
	public class PublicKeyInfo
	{
		private byte[] encoded;

		/// <summary>
		/// Initializes a new empty instance.
		/// </summary>
		public PublicKeyInfo()
		{
		}

		/// <summary>
		/// Loads a DER-encoded SubjectPublicKeyInfo.
		/// </summary>
		public void Load(Stream input)
		{
			if (input == null)
				throw new ArgumentNullException("input");
			Org.BouncyCastle.Asn1.X509.SubjectPublicKeyInfo info;
			try
			{
				info = Org.BouncyCastle.Asn1.X509.SubjectPublicKeyInfo.GetInstance(Asn1Object.FromStream(input));
			}
			catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is InvalidCastException)
			{
				throw new System.Security.Cryptography.CryptographicException("Invalid public key info.", ex);
			}
			encoded = info.GetDerEncoded();
		}
	}
}
