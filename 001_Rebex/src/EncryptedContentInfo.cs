/*
 * Holds the encrypted-content part of a message: its content type, the content-encryption
 * algorithm identifier and optional content bytes. It is filled either from a ContentInfo plus an
 * algorithm, or during decoding, where yues supplies a node for each element and yueu requires
 * both type and algorithm to exist. yuev writes the same fields back, with the content tagged [0].
 */
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class EncryptedContentInfo : IAsn1Node
{
	// Fields
	private ContentTypeNode idax;
	private Rebex.Security.Cryptography.Pkcs.AlgorithmIdentifier iday;
	private ContentData idaz;

	// Methods
	public EncryptedContentInfo()
	{
	}

	public EncryptedContentInfo(ContentInfo contentInfo, Rebex.Security.Cryptography.Pkcs.AlgorithmIdentifier contentEncryptionAlgorithm)
	{
		this.idax = new ContentTypeNode(contentInfo.ContentType);
		// The content object is taken itself, not copied; Clone copies it with rhjm.
		this.idaz = contentInfo.DetachContent();
		this.iday = contentEncryptionAlgorithm;
	}

	public EncryptedContentInfo Clone()
	{
		EncryptedContentInfo result = new EncryptedContentInfo();
		// The clone shares the type and algorithm nodes; only the content is copied, and only when
		// present.
		result.idax = this.idax;
		result.iday = this.iday;
		if (this.idaz != null)
			result.idaz = this.idaz.rhjm();

		return result;
	}

	// Properties
	public ContentTypeNode ContentType { get { return this.idax; } }

	public Rebex.Security.Cryptography.Pkcs.AlgorithmIdentifier EncryptionAlgorithm { get { return this.iday; } }

	internal ContentData GetContent()
	{
		return this.idaz;
	}

	void IAsn1Node.yuer(Asn1Type type, bool tagged, int tagNumber)
	{
		Asn1Codec.bhhg(Asn1Type.Sequence, type, tagged);
	}

	IAsn1Node IAsn1Node.yues(Asn1Type type, bool tagged, int tagNumber)
	{
		switch (tagNumber)
		{
			case 0:
				this.idax = new ContentTypeNode();
				return this.idax;

			case 1:
				this.iday = new Rebex.Security.Cryptography.Pkcs.AlgorithmIdentifier();
				return this.iday;

			// For tag number 0x10000, the content is read through a TaggedAsn1Node with tag 0 and
			// OCTET STRING type into a new ContentData.
			case 0x10000:
				{
					this.idaz = new ContentData();
					return new TaggedAsn1Node(this.idaz, 0, Asn1Type.OctetString);
				}
		}

		return null;
	}

	void IAsn1Node.yuet(byte[] buffer, int offset, int length)
	{
	}

	void IAsn1Node.yueu()
	{
		if ((this.idax == null))
			throw new System.Security.Cryptography.CryptographicException("Content info does not contain a type.");

		if ((this.iday == null))
			throw new System.Security.Cryptography.CryptographicException("Content info does not contain an encryption algorithm.");
	}

	void IAsn1Node.yuev(Asn1Writer writer)
	{
		// Without content, only type and algorithm are written; otherwise the content follows as
		// [0] through ContentValueNode.
		if ((this.idaz == null))
			writer.nqws(this.idax, this.iday);
		else
			writer.nqws(this.idax, this.iday, new TaggedAsn1Node(new ContentValueNode(this.idaz), 0, Asn1Type.Sequence));
	}

	internal Rebex.Security.Cryptography.SymmetricKeyAlgorithm CreateSymmetricAlgorithm()
	{
		return this.iday.vcpw();
	}
}
