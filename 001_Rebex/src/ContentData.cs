/*
 * Holds OCTET STRING content in a ContentSource rather than in a byte array. Decoded chunks are
 * written straight into the source, and encoding, copying, chunked reads, streaming and
 * serialization all read back from that same source.
 */
using System;
using System.IO;
using Rebex;
using Rebex.Security.Cryptography.Asn1;

internal partial class ContentData : Asn1Node, IAsn1Node
{
	private ContentSource source;

	public ContentData()
		: this(new byte[0])
	{
	}

	public ContentData(ContentSource source)
		: base(Asn1Type.OctetString)
	{
		this.source = source;
	}

	public override void Decode(Asn1Type nodeType, bool isPrimitive, int length)
	{
		Asn1Codec.CheckNodeTypeMismatch(Asn1Type.OctetString, nodeType, isPrimitive);
		// Each decode starts a fresh source and replaces any content a constructor set.
		source = new ContentSource();
		base.Decode(nodeType, isPrimitive, length);
	}

	public override void AppendData(byte[] buffer, int offset, int count)
	{
		source.Write(buffer, offset, count);
	}

	/// <summary>
	/// Nothing to do, because AppendData has already written every chunk into source.
	/// </summary>
	public override void Finish()
	{
	}

	public override int ContentLength => (int)source.Length;

	public override void Encode(Asn1Writer encoder)
	{
		encoder.WriteContent(Type, source);
	}

	public byte[] ToBytes()
	{
		return source.ToArray();
	}

	public void WriteToStream(Stream output)
	{
		source.WriteTo(output);
	}

	internal ContentData CreateSharedCopy()
	{
		// The copy refers to the same source object instead of duplicating the bytes.
		return new ContentData(source);
	}

	internal void ForEachChunk(Action<byte[], int> action)
	{
		source.ForEachChunk(action);
	}

	internal IIndexedSequence<byte> AsBuffer()
	{
		return source;
	}

	internal Stream OpenReadStream()
	{
		// Returns a view over the whole current length of the source.
		return source.CreateRangeView(0L, source.Length);
	}

	public void Serialize(SafeSerializer serializer, string name)
	{
		source.SaveState(serializer, name);
	}

	public static ContentData Deserialize(SafeSerializer serializer, string name)
	{
		ContentSource restored = ContentSource.Restore(serializer, name);
		return new ContentData(restored);
	}
}
