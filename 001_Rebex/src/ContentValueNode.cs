/*
 * A write-only wrapper around ContentData: yuev writes the wrapped content, while every decoding
 * callback throws NotSupportedException, so it must never be handed to a parser as a target.
 */
using System;
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class ContentValueNode : IAsn1Node
{
	// Fields
	readonly ContentData vdcy;

	// Methods
	public ContentValueNode(ContentData node)
	{
		this.vdcy = node;
	}

	void IAsn1Node.yuer(Asn1Type type, bool tagged,
int tagNumber)
	{
		throw new NotSupportedException();
	}

	IAsn1Node IAsn1Node.yues(Asn1Type type, bool tagged,
int tagNumber)
	{
		throw new NotSupportedException();
	}

	void IAsn1Node.yuet(byte[] buffer, int offset, int length)
	{
		throw new NotSupportedException();
	}

	void IAsn1Node.yueu()
	{
		throw new NotSupportedException();
	}

	void IAsn1Node.yuev(Asn1Writer writer)
	{
		// The content goes out as is; any tag or type around it comes from the caller's wrapper.
		writer.nqws(this.vdcy);
	}
}
