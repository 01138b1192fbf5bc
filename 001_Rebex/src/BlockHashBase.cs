/*
 * Serves as the shared streaming engine for 128-bit hashes with 64-byte blocks. Process buffers
 * input and passes each full block to the subclass's ProcessBlock, which updates the four state
 * words. GetHash appends padding and the little-endian bit length, runs the final one or two
 * blocks, and writes the state out little-endian. GetHash leaves the finalized state in place, so
 * Reset must run before an instance hashes a new message.
 */
using System;
using Rebex.Security.Cryptography;

internal abstract class BlockHashBase : IHashTransform, IDisposable {
	protected uint StateA;

	protected uint StateB;

	protected uint StateC;

	protected uint StateD;

	protected uint[] MessageWords;

	protected byte[] ByteBuffer;

	protected int BufferedCount;

	protected long BitCount;

	public int HashSize {
		get {
			return 128;
		}
	}

	public BlockHashBase() {
		MessageWords = new uint[16];
		ByteBuffer = new byte[64];
		Reset();
	}

	public void Reset() {
		// Fixed starting values for the four state words; the rest of Reset empties the buffer and
		// zeroes the bit count so a new message can begin.
		StateA = 1732584193u;
		StateB = 4023233417u;
		StateC = 2562383102u;
		StateD = 271733878u;
		BufferedCount = 0;
		BitCount = 0L;
	}

	protected abstract void ProcessBlock(byte[] block, int offset);

	public void Process(byte[] buffer, int offset, int count) {
		if (count == 0)
			return;
		BitCount += (long)count << 3;
		// Leftover bytes are topped up first: with 60 buffered and 10 new bytes, 4 complete the
		// block, that block is processed, and the remaining 6 go to the start of the buffer.
		if (BufferedCount > 0) {
			int num = ByteBuffer.Length - BufferedCount;
			if (count < num) {
				Array.Copy(buffer, offset, ByteBuffer, BufferedCount, count);
				BufferedCount += count;
				return;
			}
			Array.Copy(buffer, offset, ByteBuffer, BufferedCount, num);
			offset += num;
			count -= num;
			ProcessBlock(ByteBuffer, 0);
			BufferedCount = 0;
		}
		// Whole blocks are read straight from the caller's array without copying into ByteBuffer.
		while (count >= ByteBuffer.Length) {
			ProcessBlock(buffer, offset);
			offset += ByteBuffer.Length;
			count -= ByteBuffer.Length;
		}
		if (count > 0) {
			Array.Copy(buffer, offset, ByteBuffer, 0, count);
			BufferedCount += count;
		}
	}

	public byte[] GetHash() {
		// BufferedCount is always below 64 here, so the 0x80 marker fits; if the count then
		// exceeds 56 there is no room for the 8-byte length, so an extra zero-filled block is
		// processed first.
		ByteBuffer[BufferedCount++] = 128;
		if (BufferedCount > 56) {
			Array.Clear(ByteBuffer, BufferedCount, ByteBuffer.Length - BufferedCount);
			ProcessBlock(ByteBuffer, 0);
			Array.Clear(ByteBuffer, 0, 56);
		} else if (BufferedCount < 56) {
			Array.Clear(ByteBuffer, BufferedCount, 56 - BufferedCount);
		}
		// The low 32 bits of the length go at offset 56 and the high 32 bits at offset 60, filling
		// the block exactly.
		WriteUInt32LE(ByteBuffer, 56, (uint)BitCount);
		WriteUInt32LE(ByteBuffer, 60, (uint)(BitCount >> 32));
		ProcessBlock(ByteBuffer, 0);
		byte[] array2 = new byte[16];
		WriteUInt32LE(array2, 0, StateA);
		WriteUInt32LE(array2, 4, StateB);
		WriteUInt32LE(array2, 8, StateC);
		WriteUInt32LE(array2, 12, StateD);
		return array2;
	}

	protected static void WriteUInt32LE(byte[] buffer, int offset, uint value) {
		buffer[offset] = (byte)value;
		buffer[offset + 1] = (byte)(value >> 8);
		buffer[offset + 2] = (byte)(value >> 16);
		buffer[offset + 3] = (byte)(value >> 24);
	}

	protected static uint ReadUInt32LE(byte[] buffer, int offset) {
		return BitConverter.IsLittleEndian ? BitConverter.ToUInt32(buffer, offset) : ((uint)buffer[offset] | ((uint)buffer[offset + 1] << 8) | ((uint)buffer[offset + 2] << 16) | ((uint)buffer[offset + 3] << 24));
	}

	public static uint RotateLeft(uint value, int shift) {
		return (value << shift) | (value >> 32 - shift);
	}

	public void Dispose() {
		Reset();
	}
}
