/// <summary>
/// Implements the MD5 compression function on top of BlockHashBase. ProcessBlock loads sixteen
/// little-endian words from the 64-byte block, runs four rounds of sixteen steps on local copies of
/// the state, and adds the results back into StateA to StateD. Unlike the MD4 steps, every step
/// adds its own 32-bit constant, then adds register b after rotating. Register roles rotate a, d,
/// c, b from step to step.
/// </summary>
internal class Md5Transform : BlockHashBase {
	protected override void ProcessBlock(byte[] block, int offset) {
		uint num = StateA;
		uint num2 = StateB;
		uint num3 = StateC;
		uint num4 = StateD;
		// The shared word array is fully rewritten here before any round uses it.
		for (int i = 0; i < MessageWords.Length; i++) {
			MessageWords[i] = ReadUInt32LE(block, offset);
			offset += 4;
		}
		// Round 1 uses words 0 to 15 in order with shifts 7, 12, 17, 22 repeating.
		num = RoundF(num, num2, num3, num4, MessageWords[0], 7, 3614090360u);
		num4 = RoundF(num4, num, num2, num3, MessageWords[1], 12, 3905402710u);
		num3 = RoundF(num3, num4, num, num2, MessageWords[2], 17, 606105819u);
		num2 = RoundF(num2, num3, num4, num, MessageWords[3], 22, 3250441966u);
		num = RoundF(num, num2, num3, num4, MessageWords[4], 7, 4118548399u);
		num4 = RoundF(num4, num, num2, num3, MessageWords[5], 12, 1200080426u);
		num3 = RoundF(num3, num4, num, num2, MessageWords[6], 17, 2821735955u);
		num2 = RoundF(num2, num3, num4, num, MessageWords[7], 22, 4249261313u);
		num = RoundF(num, num2, num3, num4, MessageWords[8], 7, 1770035416u);
		num4 = RoundF(num4, num, num2, num3, MessageWords[9], 12, 2336552879u);
		num3 = RoundF(num3, num4, num, num2, MessageWords[10], 17, 4294925233u);
		num2 = RoundF(num2, num3, num4, num, MessageWords[11], 22, 2304563134u);
		num = RoundF(num, num2, num3, num4, MessageWords[12], 7, 1804603682u);
		num4 = RoundF(num4, num, num2, num3, MessageWords[13], 12, 4254626195u);
		num3 = RoundF(num3, num4, num, num2, MessageWords[14], 17, 2792965006u);
		num2 = RoundF(num2, num3, num4, num, MessageWords[15], 22, 1236535329u);
		// Round 2 takes word (1 + 5i) mod 16 for step i, giving 1, 6, 11, 0, 5 and onward to 12,
		// with shifts 5, 9, 14, 20.
		num = RoundG(num, num2, num3, num4, MessageWords[1], 5, 4129170786u);
		num4 = RoundG(num4, num, num2, num3, MessageWords[6], 9, 3225465664u);
		num3 = RoundG(num3, num4, num, num2, MessageWords[11], 14, 643717713u);
		num2 = RoundG(num2, num3, num4, num, MessageWords[0], 20, 3921069994u);
		num = RoundG(num, num2, num3, num4, MessageWords[5], 5, 3593408605u);
		num4 = RoundG(num4, num, num2, num3, MessageWords[10], 9, 38016083u);
		num3 = RoundG(num3, num4, num, num2, MessageWords[15], 14, 3634488961u);
		num2 = RoundG(num2, num3, num4, num, MessageWords[4], 20, 3889429448u);
		num = RoundG(num, num2, num3, num4, MessageWords[9], 5, 568446438u);
		num4 = RoundG(num4, num, num2, num3, MessageWords[14], 9, 3275163606u);
		num3 = RoundG(num3, num4, num, num2, MessageWords[3], 14, 4107603335u);
		num2 = RoundG(num2, num3, num4, num, MessageWords[8], 20, 1163531501u);
		num = RoundG(num, num2, num3, num4, MessageWords[13], 5, 2850285829u);
		num4 = RoundG(num4, num, num2, num3, MessageWords[2], 9, 4243563512u);
		num3 = RoundG(num3, num4, num, num2, MessageWords[7], 14, 1735328473u);
		num2 = RoundG(num2, num3, num4, num, MessageWords[12], 20, 2368359562u);
		// Round 3 takes word (5 + 3i) mod 16, giving 5, 8, 11, 14, 1 and onward to 2, with shifts
		// 4, 11, 16, 23.
		num = RoundH(num, num2, num3, num4, MessageWords[5], 4, 4294588738u);
		num4 = RoundH(num4, num, num2, num3, MessageWords[8], 11, 2272392833u);
		num3 = RoundH(num3, num4, num, num2, MessageWords[11], 16, 1839030562u);
		num2 = RoundH(num2, num3, num4, num, MessageWords[14], 23, 4259657740u);
		num = RoundH(num, num2, num3, num4, MessageWords[1], 4, 2763975236u);
		num4 = RoundH(num4, num, num2, num3, MessageWords[4], 11, 1272893353u);
		num3 = RoundH(num3, num4, num, num2, MessageWords[7], 16, 4139469664u);
		num2 = RoundH(num2, num3, num4, num, MessageWords[10], 23, 3200236656u);
		num = RoundH(num, num2, num3, num4, MessageWords[13], 4, 681279174u);
		num4 = RoundH(num4, num, num2, num3, MessageWords[0], 11, 3936430074u);
		num3 = RoundH(num3, num4, num, num2, MessageWords[3], 16, 3572445317u);
		num2 = RoundH(num2, num3, num4, num, MessageWords[6], 23, 76029189u);
		num = RoundH(num, num2, num3, num4, MessageWords[9], 4, 3654602809u);
		num4 = RoundH(num4, num, num2, num3, MessageWords[12], 11, 3873151461u);
		num3 = RoundH(num3, num4, num, num2, MessageWords[15], 16, 530742520u);
		num2 = RoundH(num2, num3, num4, num, MessageWords[2], 23, 3299628645u);
		// Round 4 takes word 7i mod 16, giving 0, 7, 14, 5, 12 and onward to 9, with shifts 6, 10,
		// 15, 21.
		num = RoundI(num, num2, num3, num4, MessageWords[0], 6, 4096336452u);
		num4 = RoundI(num4, num, num2, num3, MessageWords[7], 10, 1126891415u);
		num3 = RoundI(num3, num4, num, num2, MessageWords[14], 15, 2878612391u);
		num2 = RoundI(num2, num3, num4, num, MessageWords[5], 21, 4237533241u);
		num = RoundI(num, num2, num3, num4, MessageWords[12], 6, 1700485571u);
		num4 = RoundI(num4, num, num2, num3, MessageWords[3], 10, 2399980690u);
		num3 = RoundI(num3, num4, num, num2, MessageWords[10], 15, 4293915773u);
		num2 = RoundI(num2, num3, num4, num, MessageWords[1], 21, 2240044497u);
		num = RoundI(num, num2, num3, num4, MessageWords[8], 6, 1873313359u);
		num4 = RoundI(num4, num, num2, num3, MessageWords[15], 10, 4264355552u);
		num3 = RoundI(num3, num4, num, num2, MessageWords[6], 15, 2734768916u);
		num2 = RoundI(num2, num3, num4, num, MessageWords[13], 21, 1309151649u);
		num = RoundI(num, num2, num3, num4, MessageWords[4], 6, 4149444226u);
		num4 = RoundI(num4, num, num2, num3, MessageWords[11], 10, 3174756917u);
		num3 = RoundI(num3, num4, num, num2, MessageWords[2], 15, 718787259u);
		num2 = RoundI(num2, num3, num4, num, MessageWords[9], 21, 3951481745u);
		// The round output is added to the state that entered this block, wrapping modulo 2^32,
		// which chains the blocks together.
		StateA += num;
		StateB += num2;
		StateC += num3;
		StateD += num4;
	}

	private static uint RoundF(uint a, uint b, uint c, uint d, uint x, int shift, uint constant) {
		// Picks c where b has a 1 bit and d where it has a 0 bit, adds the word and constant,
		// rotates, then adds b.
		return b + BlockHashBase.RotateLeft(a + (b & c | ~b & d) + x + constant, shift);
	}

	private static uint RoundG(uint a, uint b, uint c, uint d, uint x, int shift, uint constant) {
		// Same selection as RoundF but steered by d: bits of b where d is 1, and bits of c where d
		// is 0.
		return b + BlockHashBase.RotateLeft(a + (b & d | c & ~d) + x + constant, shift);
	}

	private static uint RoundH(uint a, uint b, uint c, uint d, uint x, int shift, uint constant) {
		// Uses the bitwise parity of the three registers.
		return b + BlockHashBase.RotateLeft(a + (b ^ c ^ d) + x + constant, shift);
	}

	private static uint RoundI(uint a, uint b, uint c, uint d, uint x, int shift, uint constant) {
		// Where b has a 1 bit the result is NOT c; where b has a 0 bit it is c XOR NOT d.
		return b + BlockHashBase.RotateLeft(a + (c ^ (b | ~d)) + x + constant, shift);
	}
}
