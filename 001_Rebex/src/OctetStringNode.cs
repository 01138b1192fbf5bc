/*
 * Wraps an ASN.1 OCTET STRING as a primitive node, and decoding rejects any other tag.
 */
using System;
using Rebex.Security.Cryptography.Asn1;

internal partial class OctetStringNode : Asn1PrimitiveNode
{
	internal OctetStringNode()
	{
	}

	public OctetStringNode(byte[] data)
		: this(data, true)
	{
	}

	private static byte[] CloneData(byte[] data)
	{
		// Null input throws. Otherwise the node gets its own array, so later changes to the
		// caller's array do not reach it.
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		return (byte[])data.Clone();
	}

	public override void Decode(Asn1Type nodeType, bool isPrimitive, int length)
	{
		Asn1Codec.CheckNodeTypeMismatch(Asn1Type.OctetString, nodeType, isPrimitive);
		base.Decode(nodeType, isPrimitive, length);
	}

	public static OctetStringNode Decode(byte[] data)
	{
		OctetStringNode node = new OctetStringNode();
		Asn1Codec.Decode(node, data, 0, data.Length);
		return node;
	}
}
