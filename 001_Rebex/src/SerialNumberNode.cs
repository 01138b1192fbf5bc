/*
 * ASN.1 INTEGER node. Values built from an int, or from raw bytes with a sign flag, go through
 * Asn1IntegerValue to get their content bytes, while already encoded bytes are copied as they are.
 * Reading accepts only INTEGER tags. The static helpers delegate byte-level encoding, decoding and
 * comparison to ByteArrayHelper.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;

/// <summary>
/// ASN.1 integer.
/// </summary>
internal class SerialNumberNode : Asn1PrimitiveNode
{
	/// <summary>
	/// Empty constructor - for reading nodes.
	/// </summary>
	public SerialNumberNode() { }

	/// <summary>
	/// Initializes primitive ASN.1 node with integer value.
	/// </summary>
	/// <param name="value"></param>
	public SerialNumberNode(int value) :
		base(Asn1Type.Integer, DerInteger(value))
	{ }
	/// <summary>
	/// Initializes primitive ASN.1 node with integer value.
	/// </summary>
	/// <param name="data">ASN.1 encoded data of integer.</param>
	public SerialNumberNode(byte[] data) :
		base(Asn1Type.Integer, DerInteger(data))
	{ }

	/// <summary>
	/// Initializes primitive ASN.1 node with integer value.
	/// </summary>
	/// <param name="data">The value of integer.</param>
	/// <param name="positive">Specifies whether the number has to be considered as positive.</param>
	public SerialNumberNode(byte[] data, bool positive) :
		this(new Asn1IntegerValue(data, positive).ToByteArray(true))
	{ }

	/// <summary>
	/// Copies the array so that later changes by the caller do not alter the node's content; null
	/// is rejected with ArgumentNullException.
	/// </summary>
	private static byte[] DerInteger(byte[] data)
	{
		if (data == null)
			throw new ArgumentNullException("data");
		return (byte[])data.Clone();
	}
	/// <summary>
	/// Converts the int through Asn1IntegerValue, passing true to ToByteArray, and returns the
	/// resulting content bytes.
	/// </summary>
	private static byte[] DerInteger(int data)
	{
		return new Asn1IntegerValue(data).ToByteArray(true);
	}

	/// <summary>
	/// Initializes the node.
	/// </summary>
	/// <param name="type">Actual ASN.1 type of this node.</param>
	/// <param name="isConstructed">Indication whether the node is constructed.</param>
	/// <param name="depth">The depth of this node in the ASN.1 tree.</param>
	/// <exception cref="CryptographicException"><c>type</c> differs from contant <c>Asn1Type.Integer</c>.</exception>
	public override void Decode(Asn1Type type, bool isConstructed, int depth)
	{
		// The tag is checked before the base call, so a tag rejected by CheckType stops decoding
		// before the node's state is changed.
		Asn1Codec.CheckType(Asn1Type.Integer, type, isConstructed);
		base.Decode(type, isConstructed, depth);
	}

	/// <summary>
	/// Retrieves value of the integer.
	/// </summary>
	/// <returns>The integer.</returns>
	public int ToInt32()
	{
		// Reads Content, so it needs a finished node; true is passed as the positive flag of
		// Asn1IntegerValue.
		return new Asn1IntegerValue(Content, true).ToInt32();
	}

	/// <summary>
	/// Retrieves value of node that is integer.
	/// </summary>
	/// <param name="data">The node to read.</param>
	/// <returns>The integer.</returns>
	public static SerialNumberNode ReadFrom(byte[] data)
	{
		var result = new SerialNumberNode();
		// The whole array is parsed into the empty node; data must not be null, since its Length
		// is read first.
		Asn1Codec.ReadBytes(result, data, 0, data.Length);
		return result;
	}

	/// <summary>
	/// Encodes bytes of an integer.
	/// </summary>
	/// <param name="data">The bytes to encode.</param>
	/// <returns>The encoded bytes.</returns>
	public static byte[] EncodeBytes(byte[] data)
	{
		return ByteArrayHelper.EncodeInteger(data);
	}

	/// <summary>
	/// Decodes bytes of an integer.
	/// </summary>
	/// <param name="data">The data array.</param>
	/// <param name="offset">The first byte within the data array.</param>
	/// <param name="count">The count of bytes to be processed.</param>
	/// <returns>The decoded bytes.</returns>
	public static byte[] DecodeBytes(byte[] data, int offset, int count)
	{
		// Supplies CryptoHelper.CreateException to ByteArrayHelper as the factory that turns a
		// message into an exception.
		return ByteArrayHelper.DecodeInteger(data, offset, count, new Func<string, Exception>(CryptoHelper.CreateException));
	}

	/// <summary>
	/// Compares byte arrays that represent ASN.1 integers.
	/// </summary>
	/// <param name="data1">First ASN.1 integer to compare.</param>
	/// <param name="data2">Second ASN.1 integer to compare.</param>
	/// <returns>True if the integers are equal.</returns>
	public static bool BytesEqual(byte[] data1, byte[] data2)
	{
		return ByteArrayHelper.AreEqual(data1, data2);
	}
}
