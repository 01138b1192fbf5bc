/*
 * Wraps an inner ASN.1 node with a tag number and a type. yues, yuet and yueu forward unchanged to
 * the inner node. yuer forwards the stored type instead of the caller's, and writing hands the tag
 * and inner node to the writer's nqwv.
 */
using System;
using Rebex.Security.Cryptography.Asn1;

internal class TaggedAsn1Node : IAsn1Node
{
	internal IAsn1Node InnerNode
	{
		get
		{
			return this.inner;
		}
	}

	public int Tag
	{
		get
		{
			return this.tag;
		}
	}

	/// <summary>
	/// inner must not be null. tag and type are kept for writing and for yuer.
	/// </summary>
	public TaggedAsn1Node(IAsn1Node inner, int tag, Asn1Type type)
	{
		if (inner == null)
		{
			throw new ArgumentNullException("inner");
		}
		this.inner = inner;
		this.tag = tag;
		this.type = type;
	}

	public void yuer(Asn1Type type, bool isConstructed, int length)
	{
		Asn1Codec.bhhg(Asn1Type.Tagged, type, isConstructed);
		this.inner.yuer(this.type, isConstructed, length);
	}

	public IAsn1Node yues(Asn1Type type, bool isConstructed, int tag)
	{
		return this.inner.yues(type, isConstructed, tag);
	}

	public void yuet(byte[] buffer, int offset, int count)
	{
		this.inner.yuet(buffer, offset, count);
	}

	public void yueu()
	{
		this.inner.yueu();
	}

	void IAsn1Node.yuev(Asn1Writer writer)
	{
		writer.nqwv(this.tag, this.inner);
	}

	private IAsn1Node inner;

	private readonly int tag;

	private readonly Asn1Type type;
}
