using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class ContentInfoEncoder : IAsn1Node
{
	private ContentTypeNode contentType;
	private ContentData content;

	/// <summary>
	/// Creates a new non-initialized instance.
	/// </summary>
	public ContentInfoEncoder()
	{
	}

	/// <summary>
	/// Creates ASN.1 node containing information for CMS encapsulated content.
	/// </summary>
	/// <param name="contentInfo">Content info to be encoded.</param>
	/// <param name="copyContent">Value indicating whether to make a copy of the content info. This should be set
	/// to false only for objects that will not be used further.</param>
	public ContentInfoEncoder(ContentInfo contentInfo, bool copyContent)
	{
		if (contentInfo == null)
		{
			this.contentType = new ContentTypeNode("1.2.840.113549.1.7.1");
		}
		else
		{
			this.contentType = new ContentTypeNode(contentInfo.ContentType);
			if (!copyContent)
				this.content = contentInfo.DetachContent();
			else
				this.content = contentInfo.DetachContent().rhjm();
		}
	}

	/// <summary>
	/// Gets the message type.
	/// </summary>
	public ContentTypeNode ContentType
	{
		get { return this.contentType; }
	}

	/// <summary>
	/// Returns the message.
	/// </summary>
	public ContentData GetContent()
	{
		return this.content;
	}

	/// <summary>
	/// Sets the message.
	/// </summary>
	public void SetContent(ContentData content)
	{
		this.content = content;
	}

	/// <summary>
	/// Returns a copy of this object.
	/// </summary>
	public ContentInfoEncoder Clone()
	{
		ContentInfoEncoder result = new ContentInfoEncoder();

		result.contentType = this.contentType;
		if (this.content != null)
		{
			result.content = this.content.rhjm();
		}

		return result;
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
				this.contentType = new ContentTypeNode();
				return this.contentType;

			case 0x10000:
				this.content = new ContentData();
				return new TaggedContentNode(this.content, 0);

			default:
				return null;
		}
	}

	void IAsn1Node.yuet(byte[] buffer, int offset, int length)
	{
	}

	void IAsn1Node.yueu()
	{
		if ((this.contentType == null))
			throw new System.Security.Cryptography.CryptographicException("Content info does not contain a type.");
	}

	void IAsn1Node.yuev(Asn1Writer writer)
	{
		if ((this.content != null))
			writer.nqws(this.contentType, new TaggedContentNode(this.content, 0));
		else
			writer.nqws(this.contentType);
	}
}
