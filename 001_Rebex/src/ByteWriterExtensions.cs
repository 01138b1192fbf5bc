using System;

/// <summary>
/// Writes that take a segment of bytes or a 24-bit length.
/// </summary>
internal static class ByteWriterExtensions
{
	/// <summary>Writes the bytes of the segment as they are.</summary>
	public static void WriteBytes(this ByteWriter writer, ByteSegment<byte> data)
	{
		if (writer == null)
			throw new ArgumentNullException("writer");
		if (data.Count > 0)
			writer.Write(data.Array, data.Offset, data.Count);
	}

	/// <summary>As <see cref="WriteBytes"/>.</summary>
	public static void WriteSegment(this ByteWriter writer, ByteSegment<byte> data)
	{
		WriteBytes(writer, data);
	}

	/// <summary>Writes bytes that are already in network order, as they are.</summary>
	public static void ToBigEndian(this ByteWriter writer, ByteSegment<byte> data)
	{
		WriteBytes(writer, data);
	}

	/// <summary>Writes a 24-bit number, most significant byte first.</summary>
	public static void WriteUInt24(this ByteWriter writer, UInt24 value)
	{
		if (writer == null)
			throw new ArgumentNullException("writer");
		writer.WriteByte(value.HighByte);
		writer.WriteByte(value.MidByte);
		writer.WriteByte(value.LowByte);
	}
}
