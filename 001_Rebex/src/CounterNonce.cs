/*
 * Builds a per-record nonce. It writes a 64-bit counter big-endian into the right end of a zeroed
 * buffer, then XORs that buffer with the current IV.
 */
using System;
using System.Runtime.CompilerServices;
internal static class CounterNonce
{
    public static ByteSegment<byte> ApplyCounter(ByteSegment<byte> currentIv, ByteSegment<byte> buffer, ulong counter)
    {
        // The IV must hold at least the 8 counter bytes.
        if (currentIv.IsNull || (currentIv.Count < 8))
        {

            throw new ArgumentException("currentIv");
        }


        if (buffer.IsNull)
        {
            // Without a caller buffer, a new one the size of the IV is allocated.
            buffer = new byte[currentIv.Count];
        }
        ByteSegment<byte> counterBytes = ToBigEndian(counter);
        // Example: a 12-byte buffer gives an offset of 4, so bytes 0 to 3 are zeroed and bytes 4
        // to 11 receive the counter.
        int offset = buffer.Count - counterBytes.Count;
        ByteSegment<byte> tail = buffer.Slice(offset);
        ArrayHelper.Clear(buffer.Slice(0, offset));
        counterBytes.CopyTo(tail);
        // The buffer is both input and output of the XOR, so the result replaces its contents.
        CipherHelper.Xor(currentIv, buffer, buffer);
        return buffer;
    }

    private static ByteSegment<byte> ToBigEndian(ulong value)
    {
        byte[] array = BitConverter.GetBytes(value);
        // BitConverter gives bytes in host order. On little-endian hosts the array is reversed to
        // get big-endian order.
        return (!BitConverter.IsLittleEndian ? ((ByteSegment<byte>) ArrayExtensions.ToSlice<byte>(array)) : ((ByteSegment<byte>) Reverse(array)));
    }

    private static byte[] Reverse(byte[] bytes)
    {
        Array.Reverse(bytes, 0, bytes.Length);
        return bytes;
    }
}
