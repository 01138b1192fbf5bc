/*
 * Finds the certificate chain for a signer identified either by issuer and serial number or by
 * subject key identifier. The chain-array finder scans caller-supplied chains and, if nothing
 * matches, hands over to the public default finder. The system-store finder searches the caller's
 * extra store first. Unless it was created for internal use, it then searches the My,
 * TrustedPeople and AddressBook stores in that order. In every store the first matching
 * certificate is built into a chain by the default certificate engine, using the extra store as an
 * added source.
 */
using System;

using Rebex.Security.Certificates;

namespace Rebex.Security.Cryptography.Pkcs
{
	/// <summary>
	/// Provides factory methods for <see cref="ICertificateFinder"/> implementations.
	/// </summary>
	/// <overloads>
	/// <summary>
	/// Creates a new instance of <b>CertificateFinder</b>.
	/// </summary>
	/// </overloads>
	/// <threadsafety static="true" instance="true" />
	public abstract class CertificateFinder
	{
		/// <summary>
		/// The constructor is private, so this type is never instantiated. Its finders come only
		/// from the static members.
		/// </summary>
		private CertificateFinder()
		{
		}

		/// <summary>
		/// Creates a new <see cref="ICertificateFinder"/> instance wrapping a group of two-level certificate chains.
		/// </summary>
		/// <remarks>
		/// The returned certificate finder will search all first-level certificates of all provided chains
		/// (matching any specified <see cref="SubjectIdentifier"/>).
		/// </remarks>
		/// <param name="certificates">Certificate groups to find certificates in.</param>
		/// <returns>Resulting <see cref="ICertificateFinder"/> instance.</returns>
		public static ICertificateFinder CreateFinder(params CertificateChain[] certificates)
		{
			return new ChainArrayFinder(certificates);
		}

		/// <summary>
		/// Gets the default <see cref="ICertificateFinder"/> implementation.
		/// </summary>
		/// <remarks>
		/// The default certificate finder will search all supplied <see cref="CertificateStore"/>
		/// instances as well as following certificate stores, trying to match the certificate chain
		/// with a <see cref="SubjectIdentifier"/> (in this order): <see cref="CertificateStoreName.My"/>,
		/// <see cref="CertificateStoreName.TrustedPeople"/>, <see cref="CertificateStoreName.AddressBook"/>.
		/// The subsequent certificate stores are not searched if a matching certificate is found earlier.
		/// </remarks>
		public static readonly ICertificateFinder Default = new SystemStoreFinder(false);

		/// <summary>
		/// Created with internalApis set, so it searches only the store passed to Find and never
		/// opens system stores.
		/// </summary>
		internal static readonly ICertificateFinder DefaultInternal = new SystemStoreFinder(true);

		/// <summary>
		/// Returns the whole supplied chain that contains a match, not just the matching
		/// certificate.
		/// </summary>
		private class ChainArrayFinder : ICertificateFinder
		{
			private readonly CertificateChain[] certificates;

			public ChainArrayFinder(CertificateChain[] certificates)
			{
				this.certificates = certificates;
			}

			/// <summary>
			/// Tries to find a certificate chain that matches a <see cref="SubjectIdentifier"/>.
			/// </summary>
			/// <param name="subjectIdentifier">The <see cref="SubjectIdentifier"/> to match.</param>
			/// <param name="additional">Additional certificate store to use.</param>
			/// <returns>A certificate chain instance, or <b>null</b> if the chain could have not been found.</returns>
			public CertificateChain Find(SubjectIdentifier subjectIdentifier, CertificateStore additional)
			{
				if (this.certificates != null)
				{
					// Every certificate in every chain is tested, not just the first. Chains are
					// scanned in array order, so the earliest chain holding a match wins.
					for (int i = 0; i < this.certificates.Length; i++)
					{
						for (int j = 0; j < this.certificates[i].Count; ++j)
						{
							switch (subjectIdentifier.Type)
							{
								case SubjectIdentifierType.IssuerAndSerialNumber:
									// Issuers are compared by their string form. The serial
									// numbers must then be byte-for-byte equal.
									if (subjectIdentifier.Issuer.ToString() == this.certificates[i][j].GetIssuer().ToString())
									{
										if (ByteArrayHelper.ByteArrayEqual(subjectIdentifier.SerialNumber, this.certificates[i][j].GetSerialNumber()))
										{
											return this.certificates[i];
										}
									}

									break;

								case SubjectIdentifierType.SubjectKeyIdentifier:
									byte[] skid = this.certificates[i][j].GetSubjectKeyIdentifier();
									byte[] skid2 = subjectIdentifier.SubjectKeyIdentifier;

									if (ByteArrayHelper.ByteArrayEqual(skid2, skid))
									{
										return this.certificates[i];
									}

									// The fallback runs only when the certificate carries no
									// stored subject key identifier. It first compares the
									// identifier with a SHA-1 hash of the raw public key. It then
									// compares it with a SHA-1 hash of a PublicKeyInfo encoded
									// from the certificate's RSA parameters.
									if (skid == null)
									{
										// try computing SKIDs
										HashingAlgorithm alg = new HashingAlgorithm(HashingAlgorithmId.SHA1);

										skid = alg.ComputeHash(this.certificates[i][j].GetPublicKey());

										if (ByteArrayHelper.ByteArrayEqual(skid2, skid))
										{
											return this.certificates[i];
										}

										System.Security.Cryptography.RSAParameters rec = this.certificates[i][j].GetRSAParameters(false, true);

										PublicKeyInfo pki = new PublicKeyInfo(rec);

										skid = alg.ComputeHash(pki.Encode());

										if (ByteArrayHelper.ByteArrayEqual(skid2, skid))
										{
											return this.certificates[i];
										}
									}

									break;
							}
						}
					}
				}

				// Falls back to the public Default finder, not DefaultInternal. An unmatched
				// search therefore continues into the system stores.
				return Default.Find(
					subjectIdentifier,
					additional);
			}
		}

		private class SystemStoreFinder : ICertificateFinder
		{
			private readonly bool internalApis;

			public SystemStoreFinder(bool internalApis)
			{
				this.internalApis = internalApis;
			}

			/// <summary>
			/// Tries to find a certificate chain that matches a <see cref="SubjectIdentifier"/>.
			/// </summary>
			/// <param name="subjectIdentifier">The <see cref="SubjectIdentifier"/> to match.</param>
			/// <param name="additional">Additional certificate store to use.</param>
			/// <returns>A certificate chain instance, or <b>null</b> if the chain could have not been found.</returns>
			public CertificateChain Find(SubjectIdentifier subjectIdentifier, CertificateStore additional)
			{
				// The extra store is searched first. It is also passed as the chain-building
				// source.
				if (additional != null)
				{
					CertificateChain result = FindInStore(additional, subjectIdentifier, additional);

					if (result != null)
					{
						return result;
					}
				}

				// The internal instance stops here and never opens system stores.
				if (this.internalApis)
				{
					return null;
				}

				CertificateStoreName[] storeNames = new CertificateStoreName[]
				{
					CertificateStoreName.My,
					CertificateStoreName.TrustedPeople,
					CertificateStoreName.AddressBook
				};

				// Stores that do not exist are skipped. Searching stops at the first store that
				// yields a chain.
				for (int i = 0; i < storeNames.Length; i++)
				{
					if (CertificateStore.Exists(storeNames[i]))
					{
						CertificateStore store = new CertificateStore(storeNames[i]);

						CertificateChain cc = FindInStore(store, subjectIdentifier, additional);

						// try closing before we return anything
						store.Dispose();

						// The chain was built before the store was disposed, so it can still be
						// returned.
						if (cc != null)
						{
							return cc;
						}
					}
				}

				return null;
			}

			private static CertificateChain FindInStore(CertificateStore store, SubjectIdentifier subjectIdentifier, CertificateStore additional)
			{
				DistinguishedName issuer;
				byte[] serialNumber;
				byte[] subjectKeyIdentifier;
				Certificate[] certificates;

				issuer = subjectIdentifier.Issuer;

				serialNumber = subjectIdentifier.SerialNumber;

				subjectKeyIdentifier = subjectIdentifier.SubjectKeyIdentifier;

				// Any identifier type other than IssuerAndSerialNumber is looked up by subject key
				// identifier.
				if (subjectIdentifier.Type == SubjectIdentifierType.IssuerAndSerialNumber)
				{
					certificates = store.FindCertificates(issuer, serialNumber, CertificateFindOptions.None);
				}
				else
				{
					certificates = store.FindCertificates(CertificateFindType.SubjectKeyIdentifier, subjectKeyIdentifier, CertificateFindOptions.None);
				}

				if (certificates.Length == 0)
				{
					return null;
				}

				// If several certificates match, only the first is used to build the chain.
				CertificateChain chain = CertificateEngine.GetDefault().BuildChain(
					certificates[0],
					additional);

				return chain;
			}
		}
	}
}
