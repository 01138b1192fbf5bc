using System;

/// <summary>
/// Byte operations of the record ciphers.
/// </summary>
internal static class CipherHelper
{
	/// <summary>
	/// Writes <paramref name="first"/> XOR <paramref name="second"/> into <paramref name="output"/>,
	/// byte by byte, over the length of <paramref name="first"/>. The output may be one of the inputs.
	/// </summary>
	public static void Xor(ByteSegment<byte> first, ByteSegment<byte> second, ByteSegment<byte> output)
	{
		int count = first.Count;
		if (second.Count < count || output.Count < count)
			throw new ArgumentException("The segments are shorter than the first one.");
		byte[] a = first.Array;
		byte[] b = second.Array;
		byte[] c = output.Array;
		for (int i = 0; i < count; i++)
			c[output.Offset + i] = (byte)(a[first.Offset + i] ^ b[second.Offset + i]);
	}
}
