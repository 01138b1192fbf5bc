/*
 * A certificate chain as a server sends it: the leaf (end-entity) certificate first, each next one
 * the issuer of the one before; the root, when present, last.
 */
using System;
using System.Collections.Generic;

namespace Rebex.Security.Certificates
{
	/// <summary>
	/// A chain of certificates, leaf first.
	/// </summary>
	public class CertificateChain
	{
		private readonly List<Certificate> certificates;

		/// <summary>
		/// Initializes a new empty chain.
		/// </summary>
		public CertificateChain()
		{
			certificates = new List<Certificate>();
		}

		/// <summary>
		/// Gets the number of certificates.
		/// </summary>
		public int Count
		{
			get { return certificates.Count; }
		}

		/// <summary>
		/// Gets the certificate at the index.
		/// </summary>
		public Certificate this[int index]
		{
			get { return certificates[index]; }
		}

		/// <summary>
		/// Gets the leaf (end-entity) certificate, or null for an empty chain.
		/// </summary>
		public Certificate LeafCertificate
		{
			get { return certificates.Count > 0 ? certificates[0] : null; }
		}

		/// <summary>
		/// Gets the root certificate (the last one, if it is self-issued), or null.
		/// </summary>
		public Certificate RootCertificate
		{
			get
			{
				if (certificates.Count == 0)
					return null;
				Certificate last = certificates[certificates.Count - 1];
				return last.GetSubjectName() == last.GetIssuerName() ? last : null;
			}
		}

		/// <summary>
		/// Appends a certificate to the chain.
		/// </summary>
		public void Add(Certificate certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");
			certificates.Add(certificate);
		}
	}
}
