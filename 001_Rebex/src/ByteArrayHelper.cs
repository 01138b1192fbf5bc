using System;

/// <summary>
/// Byte array helpers: copies, comparisons and big-endian numbers written into an array.
/// </summary>
internal static class ByteArrayHelper
{
	/// <summary>True when both arrays are null, or have the same length and bytes.</summary>
	public static bool AreEqual(byte[] first, byte[] second)
	{
		if (first == null || second == null)
			return first == second;
		if (first.Length != second.Length)
			return false;
		return AreEqual(first, 0, second, 0, first.Length);
	}

	/// <summary>As <see cref="AreEqual(byte[], byte[])"/>.</summary>
	public static bool ByteArrayEqual(byte[] first, byte[] second)
	{
		return AreEqual(first, second);
	}

	/// <summary>
	/// Compares <paramref name="count"/> bytes of two arrays. All the bytes are compared, whatever
	/// the first difference, so the time taken tells nothing about where the arrays differ (this
	/// compares verify data and MACs).
	/// </summary>
	public static bool AreEqual(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
	{
		ArgumentValidation.CheckBufferRange(first, firstOffset, count);
		ArgumentValidation.CheckBufferRange(second, secondOffset, count);
		int difference = 0;
		for (int i = 0; i < count; i++)
			difference |= first[firstOffset + i] ^ second[secondOffset + i];
		return difference == 0;
	}

	public static byte[] Clone(byte[] data)
	{
		if (data == null)
			throw new ArgumentNullException("data");
		return (byte[])data.Clone();
	}

	/// <summary>A new array with <paramref name="count"/> bytes of <paramref name="data"/> from <paramref name="offset"/>.</summary>
	public static byte[] CopySegment(byte[] data, int offset, int count)
	{
		ArgumentValidation.CheckBufferRange(data, offset, count);
		byte[] result = new byte[count];
		Buffer.BlockCopy(data, offset, result, 0, count);
		return result;
	}

	/// <summary>As <see cref="CopySegment"/>.</summary>
	public static byte[] CopyRange(byte[] data, int offset, int count)
	{
		return CopySegment(data, offset, count);
	}

	/// <summary>As <see cref="CopySegment"/>.</summary>
	public static byte[] Extract(byte[] data, int offset, int count)
	{
		return CopySegment(data, offset, count);
	}

	/// <summary>Writes a 32-bit number into the array, most significant byte first.</summary>
	public static void WriteInt32(byte[] data, int offset, int value)
	{
		ArgumentValidation.CheckBufferRange(data, offset, 4);
		data[offset] = (byte)(value >> 24);
		data[offset + 1] = (byte)(value >> 16);
		data[offset + 2] = (byte)(value >> 8);
		data[offset + 3] = (byte)value;
	}

	/// <summary>Writes a 64-bit number into the array, most significant byte first.</summary>
	public static void WriteInt64(byte[] data, int offset, long value)
	{
		ArgumentValidation.CheckBufferRange(data, offset, 8);
		WriteInt32(data, offset, (int)(value >> 32));
		WriteInt32(data, offset + 4, (int)value);
	}
}
