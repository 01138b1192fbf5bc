/*
 * Buffers the raw content of a primitive node. AppendData collects chunks into a growing array,
 * Finish trims it to the exact size, and Encode writes the tag with that content. Decode clears
 * the buffer, so each read starts empty.
 */
using System;
using Rebex.Security.Cryptography.Asn1;

/// <summary>
/// Primitive ASN.1 node.
/// </summary>
internal abstract partial class Asn1PrimitiveNode : Asn1Node
{
	/// <summary>
	/// Buffer to hold pre-read data.
	/// </summary>
	private byte[] pendingData;

	/// <summary>
	/// The actual size of <c>pendingData</c> - may be smaller than <c>pendingData.Length</c>.
	/// </summary>
	private int pendingDataSize;

	/// <summary>
	/// Initializes a new instance of the <see cref="Asn1PrimitiveNode"/> class.
	/// </summary>
	protected Asn1PrimitiveNode() :
		base(default(Asn1Type))
	{ }

	/// <summary>
	/// Gets the content of this node collected so far.
	/// </summary>
	/// <value>The content of this node.</value>
	public byte[] Content
	{
		get { return pendingData; }
	}

	/// <summary>
	/// Remembers the type of this node.
	/// </summary>
	/// <param name="actualType">Actual type of the node as it is stated in src.</param>
	/// <param name="isConstructed">Indicates whether the node is constructed.</param>
	/// <param name="depth">Depth of node in the tree.</param>
	public override void Decode(Asn1Type actualType, bool isConstructed, int depth)
	{
		base.Decode(actualType, isConstructed, depth);
		// Clearing here discards any content from an earlier read of the same node.
		pendingDataSize = 0;
		pendingData = null;
	}

	/// <summary>
	/// Called during reading process to store data in internal structures for later commit.
	/// </summary>
	/// <param name="data">The data array.</param>
	/// <param name="start">The first byte within the data array.</param>
	/// <param name="length">The count of bytes to be processed.</param>
	public override void AppendData(byte[] data, int start, int length)
	{
		// The first chunk gets an array of exactly its length, so content that arrives in one
		// chunk needs no later copy in Finish.
		if (pendingData == null)
			pendingData = new byte[length];
		else
		{
			int newSize = pendingDataSize + length;
			if (pendingData.Length < newSize)
			{
				// Growth at least doubles, and beyond 4095 bytes it is rounded up to the next
				// multiple of 4096. For example, a full 3000-byte buffer receiving 500 more gives
				// max(6000, 3500) = 6000, rounded to (6000 | 0xfff) + 1 = 8192.
				newSize = Math.Max(pendingData.Length * 2, newSize);
				if (newSize > 0xfff)
					newSize = (newSize | 0xfff) + 1;
				var newData = new byte[newSize];
				pendingData.CopyTo(newData, 0);
				pendingData = newData;
			}
		}
		Array.Copy(data, start, pendingData, pendingDataSize, length);
		pendingDataSize = pendingDataSize + length;
	}

	/// <summary>
	/// Called to process the data collected so far.
	/// </summary>
	public override void Finish()
	{
		// After Finish, Content is never null and its length equals ContentLength; before it,
		// Content may carry unused spare bytes past the collected data.
		if (pendingData == null)
			pendingData = new byte[0];
		else if (pendingDataSize != pendingData.Length)
		{
			var t = new byte[pendingDataSize];
			Array.Copy(pendingData, 0, t, 0, pendingDataSize);
			pendingData = t;
		}
	}

	/// <summary>
	/// Gets the count of bytes collected so far.
	/// </summary>
	/// <value>The count of bytes.</value>
	public override int ContentLength
	{
		get { return pendingDataSize; }
	}

	/// <summary>
	/// Called when this node needs to be written to the result.
	/// </summary>
	/// <param name="der">The DER document to write to.</param>
	public override void Encode(Asn1Writer der)
	{
		// Before Finish the buffer may be null or carry spare bytes, so the written content
		// depends on Finish having run.
		der.WriteNode(Type, pendingData);
	}

	/// <summary>
	/// Gets the DER encoding of this node.
	/// </summary>
	/// <returns>The encoded node.</returns>
	public byte[] GetEncoded()
	{
		return Asn1Writer.EncodeNode(this);
	}
}
