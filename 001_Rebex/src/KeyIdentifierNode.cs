/*
 * ASN.1 OCTET STRING node. The constructors take either a whole array or a slice of one, and a
 * slice is copied out first. Reading accepts only OCTET STRING tags, and ReadOctetsFrom parses a
 * node from a byte array.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;

/// <summary>
/// Encapsulates ASN.1 octet string.
/// </summary>
internal partial class KeyIdentifierNode : Asn1PrimitiveNode
{
	/// <summary>
	/// No initialization.
	/// </summary>
	internal KeyIdentifierNode()
	{ }

	/// <summary>
	/// Initializer for ASN.1 encoded data.
	/// </summary>
	/// <param name="data">The encoded content.</param>
	public KeyIdentifierNode(byte[] data) :
		this(data, true)
	{ }

	/// <summary>
	/// Initializer for byte array with base index and length.
	/// </summary>
	/// <param name="data">The array.</param>
	/// <param name="index">The index.</param>
	/// <param name="length">The length.</param>
	public KeyIdentifierNode(byte[] data, int index, int length) :
		this(Subarray(data, index, length), true)
	{ }

	static private byte[] Subarray(byte[] data, int index, int length)
	{
		if (data == null)
			throw new ArgumentNullException("data");

		// Copies the range into a new array of exactly length bytes, so the node never shares the
		// caller's array; Array.Copy throws when index and length fall outside data.
		var ret = new byte[length];
		Array.Copy(data, index, ret, 0, length);
		return ret;
	}

	/// <summary>
	/// Sets the type of this node.
	/// </summary>
	/// <param name="type">Decoded ASN.1 type of the node.</param>
	/// <param name="isConstructed">Indicates whether the node is constructed.</param>
	/// <param name="depth">The depth of this node in the ASN.1 tree.</param>
	public override void Decode(Asn1Type type, bool isConstructed, int depth)
	{
		Asn1Codec.CheckType(Asn1Type.OctetString, type, isConstructed);
		base.Decode(type, isConstructed, depth);
	}


	/// <summary>
	/// Reads node from bytes.
	/// </summary>
	/// <param name="data">The node to read.</param>
	/// <returns>The node.</returns>
	public static KeyIdentifierNode ReadOctetsFrom(byte[] data)
	{
		var result = new KeyIdentifierNode();
		// data must not be null, since its Length is read before parsing.
		Asn1Codec.ReadBytes(result, data, 0, data.Length);
		return result;
	}
}
