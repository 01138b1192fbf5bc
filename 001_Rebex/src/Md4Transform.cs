/// <summary>
/// Implements the MD4 compression function on top of BlockHashBase. ProcessBlock reads the 64-byte
/// block as sixteen little-endian words, runs three rounds of sixteen steps on local copies of the
/// state, and adds the results back into StateA to StateD. Each step updates one register. Register
/// roles rotate a, d, c, b, so every register is updated four times per round.
/// </summary>
internal class Md4Transform : BlockHashBase {
	protected override void ProcessBlock(byte[] block, int offset) {
		uint num = StateA;
		uint num2 = StateB;
		uint num3 = StateC;
		uint num4 = StateD;
		// MessageWords is shared by the instance and is fully overwritten for each block before
		// any round reads it.
		for (int i = 0; i < MessageWords.Length; i++) {
			MessageWords[i] = ReadUInt32LE(block, offset);
			offset += 4;
		}
		// Round 1 takes the words in order 0 to 15 with shifts 3, 7, 11, 19 repeating and no added
		// constant.
		num = RoundF(num, num2, num3, num4, MessageWords[0], 3);
		num4 = RoundF(num4, num, num2, num3, MessageWords[1], 7);
		num3 = RoundF(num3, num4, num, num2, MessageWords[2], 11);
		num2 = RoundF(num2, num3, num4, num, MessageWords[3], 19);
		num = RoundF(num, num2, num3, num4, MessageWords[4], 3);
		num4 = RoundF(num4, num, num2, num3, MessageWords[5], 7);
		num3 = RoundF(num3, num4, num, num2, MessageWords[6], 11);
		num2 = RoundF(num2, num3, num4, num, MessageWords[7], 19);
		num = RoundF(num, num2, num3, num4, MessageWords[8], 3);
		num4 = RoundF(num4, num, num2, num3, MessageWords[9], 7);
		num3 = RoundF(num3, num4, num, num2, MessageWords[10], 11);
		num2 = RoundF(num2, num3, num4, num, MessageWords[11], 19);
		num = RoundF(num, num2, num3, num4, MessageWords[12], 3);
		num4 = RoundF(num4, num, num2, num3, MessageWords[13], 7);
		num3 = RoundF(num3, num4, num, num2, MessageWords[14], 11);
		num2 = RoundF(num2, num3, num4, num, MessageWords[15], 19);
		// Round 2 walks the words by column, first 0, 4, 8, 12, then 1, 5, 9, 13, and so on, with
		// shifts 3, 5, 9, 13.
		num = RoundG(num, num2, num3, num4, MessageWords[0], 3);
		num4 = RoundG(num4, num, num2, num3, MessageWords[4], 5);
		num3 = RoundG(num3, num4, num, num2, MessageWords[8], 9);
		num2 = RoundG(num2, num3, num4, num, MessageWords[12], 13);
		num = RoundG(num, num2, num3, num4, MessageWords[1], 3);
		num4 = RoundG(num4, num, num2, num3, MessageWords[5], 5);
		num3 = RoundG(num3, num4, num, num2, MessageWords[9], 9);
		num2 = RoundG(num2, num3, num4, num, MessageWords[13], 13);
		num = RoundG(num, num2, num3, num4, MessageWords[2], 3);
		num4 = RoundG(num4, num, num2, num3, MessageWords[6], 5);
		num3 = RoundG(num3, num4, num, num2, MessageWords[10], 9);
		num2 = RoundG(num2, num3, num4, num, MessageWords[14], 13);
		num = RoundG(num, num2, num3, num4, MessageWords[3], 3);
		num4 = RoundG(num4, num, num2, num3, MessageWords[7], 5);
		num3 = RoundG(num3, num4, num, num2, MessageWords[11], 9);
		num2 = RoundG(num2, num3, num4, num, MessageWords[15], 13);
		// Round 3 uses the order 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 with shifts
		// 3, 9, 11, 15.
		num = RoundH(num, num2, num3, num4, MessageWords[0], 3);
		num4 = RoundH(num4, num, num2, num3, MessageWords[8], 9);
		num3 = RoundH(num3, num4, num, num2, MessageWords[4], 11);
		num2 = RoundH(num2, num3, num4, num, MessageWords[12], 15);
		num = RoundH(num, num2, num3, num4, MessageWords[2], 3);
		num4 = RoundH(num4, num, num2, num3, MessageWords[10], 9);
		num3 = RoundH(num3, num4, num, num2, MessageWords[6], 11);
		num2 = RoundH(num2, num3, num4, num, MessageWords[14], 15);
		num = RoundH(num, num2, num3, num4, MessageWords[1], 3);
		num4 = RoundH(num4, num, num2, num3, MessageWords[9], 9);
		num3 = RoundH(num3, num4, num, num2, MessageWords[5], 11);
		num2 = RoundH(num2, num3, num4, num, MessageWords[13], 15);
		num = RoundH(num, num2, num3, num4, MessageWords[3], 3);
		num4 = RoundH(num4, num, num2, num3, MessageWords[11], 9);
		num3 = RoundH(num3, num4, num, num2, MessageWords[7], 11);
		num2 = RoundH(num2, num3, num4, num, MessageWords[15], 15);
		// Adding the round output to the incoming state chains this block to all earlier ones; the
		// additions wrap modulo 2^32.
		StateA += num;
		StateB += num2;
		StateC += num3;
		StateD += num4;
	}

	/// <summary>
	/// The boolean part picks, bit by bit, c where b is 1 and d where b is 0, then adds the word
	/// and rotates.
	/// </summary>
	private static uint RoundF(uint a, uint b, uint c, uint d, uint x, int shift) {
		return BlockHashBase.RotateLeft(a + (b & c | ~b & d) + x, shift);
	}

	/// <summary>
	/// The boolean part is the bitwise majority of b, c and d, and a fixed constant is added before
	/// rotating.
	/// </summary>
	private static uint RoundG(uint a, uint b, uint c, uint d, uint x, int shift) {
		return BlockHashBase.RotateLeft(a + (b & c | b & d | c & d) + x + 1518500249u, shift);
	}

	/// <summary>
	/// The boolean part is the bitwise parity of b, c and d, with a different fixed constant.
	/// </summary>
	private static uint RoundH(uint a, uint b, uint c, uint d, uint x, int shift) {
		return BlockHashBase.RotateLeft(a + (b ^ c ^ d) + x + 1859775393u, shift);
	}
}
