using System;

/*
 * The LZ77 half of DeflateEncoder: the code tables of deflate (and of deflate64, whose window is
 * 64 KB and whose last length code carries 16 extra bits), filling the sliding window from the
 * input, and the hash-chain search for the longest match at strStart.
 *
 * head and prev hold window positions plus blockOffset; sliding the window by n bytes adds n to
 * blockOffset instead of rewriting head, so an entry minus blockOffset is always a position in
 * the current window (negative once it has slid out).
 */
internal partial class DeflateEncoder
{
	static DeflateEncoder()
	{
		LengthBase = new int[29];
		LengthExtraBits = new int[29];
		LengthCodes = new int[259];
		int length = 3;
		for (int code = 0; code < 28; code++)
		{
			int extra = (code < 8) ? 0 : (code - 4) >> 2;
			LengthBase[code] = length;
			LengthExtraBits[code] = extra;
			for (int i = 0; i < (1 << extra) && length < 258; i++)
			{
				LengthCodes[length++] = 257 + code;
			}
		}
		LengthBase[28] = 258;
		LengthExtraBits[28] = 0;
		LengthCodes[258] = 285;

		DistanceBase = new int[32];
		DistanceExtraBits = new int[32];
		DistanceCodes = new byte[767];
		int distance = 1;
		for (int code = 0; code < 32; code++)
		{
			int extra = (code < 4) ? 0 : (code - 2) >> 1;
			DistanceBase[code] = distance;
			DistanceExtraBits[code] = extra;
			for (int i = 0; i < (1 << extra); i++, distance++)
			{
				DistanceCodes[(distance > 256) ? 255 + (distance - 1 >> 7) : distance] = (byte)code;
			}
		}
	}

	/// <summary>
	/// Copies as much of the input as fits behind the lookahead, first sliding the window when
	/// less than minLookahead bytes are free; the window keeps windowSize bytes of history.
	/// </summary>
	private void FillWindow(byte[] input, ref int offset, ref int count)
	{
		int free = this.bufferSize - this.strStart - this.lookahead;
		if (free < this.minLookahead && this.strStart > this.windowSize)
		{
			int shift = this.strStart - this.windowSize;
			Buffer.BlockCopy(this.window, shift, this.window, 0, this.windowSize + this.lookahead);
			Array.Copy(this.prev, shift, this.prev, 0, this.bufferSize - shift);
			this.strStart -= shift;
			this.blockOffset += shift;
			free += shift;
		}
		int n = Math.Min(free, count);
		if (n <= 0)
		{
			return;
		}
		Buffer.BlockCopy(input, offset, this.window, this.strStart + this.lookahead, n);
		this.lookahead += n;
		offset += n;
		count -= n;
	}

	/// <summary>
	/// Inserts the string at strStart into its hash chain and walks at most chainLength earlier
	/// strings of the chain for one longer than <paramref name="length"/>. Returns true and sets
	/// distance and length when one is found; otherwise leaves both as they were.
	/// </summary>
	private bool FindLongestMatch(int chainLength, ref int distance, ref int length)
	{
		this.insertHash = ((this.insertHash << this.hashShift) ^ this.window[this.strStart + 2]) & this.hashMask;
		int candidate = this.head[this.insertHash] - this.blockOffset;
		this.prev[this.strStart] = this.head[this.insertHash];
		this.head[this.insertHash] = this.strStart + this.blockOffset;

		int limit = Math.Min(this.lookahead, this.maxMatch);
		int best = length;
		if (limit <= best)
		{
			return false;
		}
		int nice = (this.niceLength > 0) ? Math.Min(this.niceLength, limit) : limit;
		int bestDistance = 0;
		int last = this.strStart;
		while (chainLength-- > 0 && candidate >= 0 && candidate < last && this.strStart - candidate <= this.windowSize)
		{
			if (this.window[candidate + best] == this.window[this.strStart + best] && this.window[candidate] == this.window[this.strStart])
			{
				int matched = 0;
				while (matched < limit && this.window[candidate + matched] == this.window[this.strStart + matched])
				{
					matched++;
				}
				if (matched > best)
				{
					best = matched;
					bestDistance = this.strStart - candidate;
					if (matched >= nice)
					{
						break;
					}
				}
			}
			last = candidate;
			candidate = this.prev[candidate] - this.blockOffset;
		}
		if (bestDistance == 0)
		{
			return false;
		}
		distance = bestDistance;
		length = best;
		return true;
	}
}
