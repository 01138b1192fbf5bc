/*
 * Holds certificate extensions in order as an ASN.1 Sequence. The public constructor passes itself
 * and the given bytes to Asn1Codec.bhhd, and each child that GetChildNode returns is a new empty
 * CertificateExtension added straight to the entries. The string indexer finds an extension by
 * comparing each Oid with the value of an ObjectIdentifier built from the argument.
 */
using System;

using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;

namespace Rebex.Security.Certificates
{
	/// <include file='CertificateExtensionCollection.doc.xml' path='/doc/class[@name="CertificateExtensionCollection"]/*'/>
	/// <seealso cref="Certificate.Extensions">Certificate.Extensions Property</seealso>
	/// <threadsafety static="false" instance="false"/>
	/// <conditional value="!target_monodroid" />
	public class CertificateExtensionCollection : CryptographicCollection<CertificateExtension>, IAsn1Node
	{
		/// <summary>
		/// Gives an empty collection with no decoding.
		/// </summary>
		internal CertificateExtensionCollection()
			: base(Asn1Type.Sequence)
		{ }

		/// <include file='CertificateExtensionCollection.doc.xml' path='/doc/certificateextenionscollection/ctor/*'/>
		public CertificateExtensionCollection(byte[] data)
			: this()
		{
			Asn1Codec.bhhd(this, data);
		}

		IAsn1Node IAsn1Node.GetChildNode(Asn1Type type, bool isConstructed, int tag)
		{
			var item = new CertificateExtension();
			// The extension is added through Entries, which skips the null and read-only checks.
			Entries.Add(item);
			return item;
		}

		/// <include file='CertificateExtensionCollection.doc.xml' path='/doc/certificateextenionscollection/oid/*'/>
		/// <conditional value="!target_monodroid" />
		public CertificateExtension this[string oid]
		{
			get
			{
				if (oid == null)
				{
					throw new ArgumentNullException(nameof(oid));
				}

				var o = new ObjectIdentifier(oid);
				foreach(var item in this)
				{
					// The first match is returned, so a later extension with the same Oid is never
					// reached here. When nothing matches, the result is null.
					if (item.Oid == o.Value)
						return item;
				}
				return null;
			}
		}
	}
}
