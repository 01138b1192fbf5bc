/*
 * Holds a signed message's certificates and revocation lists and reads and writes them as one
 * ASN.1 Sequence. While reading, each context-tagged child is routed to its own collection through
 * a TaggedAsn1Node. When writing, only non-empty collections are emitted, so a node with neither
 * writes an empty Sequence. Both collections are created by the constructor and handed out
 * directly, so callers fill them in place.
 */
using System.Collections;

using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class CertificateSetNode : IAsn1Node
{
	private readonly CertificateCollection certificates;
	private readonly CertificateRevocationListCollection revocationLists;

	public CertificateCollection Certificates
	{
		get { return this.certificates; }
	}

	public CertificateRevocationListCollection CertificateRevocationLists
	{
		get { return this.revocationLists; }
	}

	/// <summary>
	/// True only when there are no certificates and the revocation list collection is null or holds
	/// nothing.
	/// </summary>
	public bool IsEmpty
	{
		get
		{
			if (this.certificates.Count > 0)
			{
				return false;
			}

			return this.revocationLists == null || this.revocationLists.Count == 0;
		}
	}

	public CertificateSetNode()
	{
		this.certificates = new CertificateCollection();

		this.revocationLists = new CertificateRevocationListCollection();
	}

	#region IAsn1Node Members

	void IAsn1Node.BeginRead(Asn1Type type, bool isConstructed, int length)
	{
		Asn1Codec.ReadTag(
			Asn1Type.Sequence,
			type,
			isConstructed);
	}

	/// <summary>
	/// Tag 0x10000 routes the child into the certificate collection and 0x10001 into the revocation
	/// lists, each read as a Set. Any other tag returns null.
	/// </summary>
	IAsn1Node IAsn1Node.BeginReadConstructedData(Asn1Type type, bool isConstructed, int tag)
	{
		switch (tag - 0x10000)
		{
			case 0:
				{ return new TaggedAsn1Node(certificates, 0, Asn1Type.Set); }

			case 1:
				{ return new TaggedAsn1Node(revocationLists, 1, Asn1Type.Set); }
		}

		return null;
	}

	void IAsn1Node.ReadPrimitive(byte[] buffer, int index, int length)
	{
	}

	void IAsn1Node.EndRead()
	{
	}

	/// <summary>
	/// Each collection that holds at least one item is wrapped in a TaggedAsn1Node with tag 0 or 1.
	/// The certificates always come before the revocation lists in the written Sequence.
	/// </summary>
	void IAsn1Node.Encode(Asn1Writer dest)
	{
		ArrayList encoders = new ArrayList();

		if (this.certificates != null)
		{
			if (this.certificates.Count > 0)
			{
				encoders.Add(new TaggedAsn1Node(this.certificates, 0, Asn1Type.Set));
			}
		}

		if (this.revocationLists != null)
		{
			if (this.revocationLists.Count > 0)
			{
				encoders.Add(new TaggedAsn1Node(this.revocationLists, 1, Asn1Type.Set));
			}
		}

		dest.WriteCompositeValue(Asn1Type.Sequence, encoders);
	}

	#endregion
}
