/*
 * Holds certificates as an ASN.1 Set that a decoder fills through GetChildNode, and checks
 * membership by certificate bytes rather than by reference. Each decoded child becomes a new empty
 * Certificate that is appended and returned so the decoder can fill it.
 */
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;

namespace Rebex.Security.Certificates
{
	/// <include file='CertificateCollection.doc.xml' path='/doc/class[@name="CertificateCollection"]/*'/>
	/// <threadsafety static="true" instance="true" />
	/// <seealso cref="CertificateChain"/>
	/// <category>Certificate Lists</category>
	/// <conditional value="!target_monodroid" />
	public class CertificateCollection : CryptographicCollection<Certificate>, IAsn1Node
	{
		/// <include file='CertificateCollection.doc.xml' path='/doc/certificatecollection/ctor/*'/>
		public CertificateCollection()
			: base(Asn1Type.Set)
		{ }

		IAsn1Node IAsn1Node.GetChildNode(Asn1Type type, bool isConstructed, int tag)
		{
			var item = new Certificate();
			// The item is appended through Entries, which skips the null and read-only checks of
			// Add.
			Entries.Add(item);
			return item;
		}

		internal bool ContainsCertificate(Certificate certificate)
		{
			// A null certificate gives false instead of throwing.
			if (certificate == null)
				return false;

			// Two different Certificate objects with identical raw data count as a match.
			byte[] rawData = certificate.GetRawCertData();
			for (int i = 0; i < Count; i++)
			{
				if (SerialNumberNode.BytesEqual(rawData, this[i].GetRawCertData()))
					return true;
			}
			return false;
		}
	}
}
