/*
 * Keeps a certificate's raw bytes, a key identifier computed once from the certificate, and a
 * private key. Lookups can then match by key identifier or by exact bytes, and can rebuild a
 * Certificate or an X509Certificate2 on request.
 */
using System.Security.Cryptography.X509Certificates;

using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Pkcs;

internal struct KeyedCertificate
	{
		private readonly PrivateKeyInfo privateKey;
		private readonly byte[] rawData;
		private readonly byte[] keyIdentifier;

        public KeyedCertificate(X509Certificate2 cert, PrivateKeyInfo privateKey)
		{
			rawData = cert.GetRawCertData();
			this.privateKey = privateKey;

            // Computed once here, so MatchesKeyIdentifier never has to parse the certificate
            // again.
            keyIdentifier = KeyIdentifiers.pnmo(cert);
		}

		public Certificate ToCertificate(CertificateStore store)
		{
			// Do not clone the privateKey so it can be easily bound to certificate.
			return Certificate.qelz(rawData, privateKey, !store.jftz);
		}

        public X509Certificate2 ToX509Certificate()
        {
            return new X509Certificate2(rawData);
        }

		public bool MatchesKeyIdentifier(byte[] identifier)
		{
			return SerialNumberNode.BytesEqual(identifier, keyIdentifier);
		}

		public bool MatchesRawData(byte[] data)
		{
			return SerialNumberNode.BytesEqual(data, rawData);
		}

		public byte[] GetRawData()
		{
			// Returns the stored array itself, so writing to it changes what MatchesRawData and
			// the rebuild methods use.
			return rawData;
		}
	}
