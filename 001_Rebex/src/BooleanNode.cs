/*
 * Wraps an ASN.1 BOOLEAN as a primitive node. Encoding writes one byte, FF for true and 00 for
 * false, and decoding checks the tag before the base class collects the content.
 */
using Rebex.Security.Cryptography.Asn1;

internal class BooleanNode : Asn1PrimitiveNode
{
	public BooleanNode()
	{
	}

	public BooleanNode(bool value)
		: base(Asn1Type.Boolean, GetBytes(value))
	{
	}

	private static byte[] GetBytes(bool value)
	{
		byte[] array = new byte[1];
		byte b;
		if (!value)
		{
			b = 0;
		}
		else
		{
			b = byte.MaxValue;
		}
		array[0] = b;
		return array;
	}

	public override void Decode(Asn1Type nodeType, bool isPrimitive, int length)
	{
		Asn1Codec.CheckNodeTypeMismatch(Asn1Type.Boolean, nodeType, isPrimitive);
		base.Decode(nodeType, isPrimitive, length);
	}

	public bool GetValue()
	{
		byte[] bytes = base.Content;
		if (bytes != null && bytes.Length == 1)
		{
			// Only a single FF byte reads as true. Any other content, including other nonzero
			// bytes, gives false.
			return bytes[0] == byte.MaxValue;
		}
		return false;
	}

	public static BooleanNode Decode(byte[] data)
	{
		BooleanNode node = new BooleanNode();
		Asn1Codec.Decode(node, data, 0, data.Length);
		return node;
	}
}
