/*
 * Turns input bytes into deflate-style tokens: literal bytes, or length/distance pairs found by
 * searching hash chains over a sliding byte window. The constructor sizes the hash table, and the
 * CompressionLevel and LargeWindow setters set search limits and buffer sizes. EmitTokens fills
 * the window, looks for a match at strStart, writes each literal or code-plus-extra-value pair
 * into tokens, counts symbol frequencies and extra bits, and links passed positions into the hash
 * chains. Window, chain and cursor fields carry over between calls.
 */
using System;

internal partial class DeflateEncoder
{
	private bool largeWindow;
	private int maxMatch;
	private int bufferSize;
	private byte[] window;
	private int[] prev;
	private readonly int[] head;
	private readonly int hashSize;
	private readonly int hashMask;
	private readonly int hashShift;
	private readonly int windowSize;
	private int minLookahead;
	private int maxChain;
	private int niceLength;
	private int goodLength;
	private int maxLazy;
	private int strStart;
	private int lookahead;
	private int insertHash;
	private int blockOffset;
	private int compressionLevel;
	private static readonly int[] LengthCodes;
	private static readonly int[] LengthBase;
	internal static readonly int[] LengthExtraBits;
	private static readonly byte[] DistanceCodes;
	private static readonly int[] DistanceBase;
	internal static readonly int[] DistanceExtraBits;

	public DeflateEncoder(bool largeWindow, int hashBits, int windowBits, int level)
	{
		this.windowSize = 1 << windowBits;
		this.CompressionLevel = level;
		this.LargeWindow = largeWindow;
		this.hashSize = 1 << hashBits;
		this.hashMask = this.hashSize - 1;
		this.head = new int[this.hashSize];
		this.hashShift = (hashBits - 1) / 3 + 1;
	}

	public int CompressionLevel
	{
		get
		{
			return this.compressionLevel;
		}
		set
		{
			this.compressionLevel = value;
			// Level 0 leaves the search limits unchanged. Levels 1–4 don't set goodLength or
			// maxLazy, so those keep their previous values (0 on a new instance).
			switch (value)
			{
			case 0:
				return;
			case 1:
				this.maxChain = 4;
				this.niceLength = 4;
				return;
			case 2:
				this.maxChain = 8;
				this.niceLength = 8;
				return;
			case 3:
				this.maxChain = 16;
				this.niceLength = 16;
				return;
			case 4:
				this.maxChain = 32;
				this.niceLength = 32;
				return;
			case 5:
				this.maxChain = 64;
				this.niceLength = 32;
				this.goodLength = 8;
				this.maxLazy = 8;
				return;
			case 6:
				this.maxChain = 128;
				this.niceLength = 64;
				this.goodLength = 12;
				this.maxLazy = 16;
				return;
			case 7:
				this.maxChain = 192;
				this.niceLength = 96;
				this.goodLength = 14;
				this.maxLazy = 24;
				return;
			case 8:
				this.maxChain = 512;
				this.niceLength = 192;
				this.goodLength = 24;
				this.maxLazy = 64;
				return;
			case 9:
				this.maxChain = 2048;
				this.niceLength = 258;
				this.goodLength = 32;
				this.maxLazy = 257;
				return;
			case 10:
				this.maxChain = 3192;
				this.niceLength = 258;
				this.goodLength = 48;
				this.maxLazy = 257;
				return;
			default:
				throw ArgumentErrors.OutOfRange("value", value, "Compression level has to be a number between 0 and 9.");
			}
		}
	}

	public bool LargeWindow
	{
		set
		{
			this.largeWindow = value;
			if (!value)
			{
				this.bufferSize = this.windowSize * 2;
				this.minLookahead = 262;
				this.maxMatch = 258;
			}
			else
			{
				this.bufferSize = this.windowSize * 3;
				this.minLookahead = this.windowSize + 2;
				this.maxMatch = 65538;
			}
			// Arrays only grow; switching back to the small window keeps the larger buffers.
			if (this.window == null || this.window.Length < this.bufferSize)
			{
				this.prev = new int[this.bufferSize];
				this.window = new byte[this.bufferSize];
			}
		}
	}

	public int EmitTokens(byte[] input, int offset, int count, int[] tokens, int tokenIndex, int[] literalFrequencies, int[] distanceFrequencies, ref int extraBits)
	{
		int start = tokenIndex;
		this.FillWindow(input, ref offset, ref count);
		if (this.lookahead >= 3)
		{
			this.insertHash = this.window[this.strStart] << this.hashShift ^ this.window[this.strStart + 1];
		}
		while (true)
		{
			// Returns the number of token slots written once no input is left.
			if (this.lookahead <= this.minLookahead)
			{
				this.FillWindow(input, ref offset, ref count);
				if (this.lookahead == 0)
				{
					return tokenIndex - start;
				}
			}
			if (this.lookahead >= 3)
			{
				int distance = 0;
				int length = 2;
				if (this.FindLongestMatch(this.maxChain, ref distance, ref length))
				{
					int advance = length;
					// Lazy step: move one byte ahead and search again, with a quarter of the chain
					// if the match is already good. A better match emits the skipped byte as a
					// literal. Otherwise the first match stands and advance drops by one because
					// strStart has already moved.
					if (length <= this.maxLazy && length < this.lookahead)
					{
						this.strStart++;
						this.lookahead--;
						advance--;
						if (this.FindLongestMatch((length >= this.goodLength) ? (this.maxChain >> 2) : this.maxChain, ref distance, ref length))
						{
							advance = length;
							byte previous = this.window[this.strStart - 1];
							tokens[tokenIndex++] = previous;
							literalFrequencies[previous]++;
						}
					}
					int position = this.strStart;
					this.strStart += advance;
					this.lookahead -= advance;
					int end;
					// Near the end of data, positions without two following bytes are not hashed;
					// with lookahead 1, end is strStart-1.
					if (this.lookahead < 2)
					{
						end = this.strStart - 2 + this.lookahead;
					}
					else
					{
						end = this.strStart;
					}
					// Fast levels hash only the tail of long matches: level 1 hashes the last 3
					// positions, and level 2 with advance 40 hashes the last 15.
					if (this.compressionLevel <= 3 && advance > 16)
					{
						switch (this.compressionLevel - 1)
						{
						case 0:
							position = end - 4;
							break;
						case 1:
							position = end - Math.Min(16, advance >> 1);
							break;
						case 2:
							position = end - Math.Min(32, advance >> 1);
							break;
						}
						this.insertHash = this.window[position + 1] << this.hashShift ^ this.window[position + 2];
					}
					position++;
					while (position < end)
					{
						this.insertHash = ((this.insertHash << this.hashShift) ^ this.window[position + 2]) & this.hashMask;
						this.prev[position] = this.head[this.insertHash];
						// head holds the newest absolute position per hash and prev links each
						// position to the older one.
						this.head[this.insertHash] = position + this.blockOffset;
						position++;
					}
					// Lengths of 258 or more are sent as symbol 285 with a raw value: length 1000
					// gives 997.
					if (length >= 258 && this.largeWindow)
					{
						tokens[tokenIndex++] = 285;
						literalFrequencies[285]++;
						tokens[tokenIndex++] = length - 3;
						extraBits += 16;
					}
					else
					{
						int lengthCode = DeflateEncoder.LengthCodes[length];
						tokens[tokenIndex++] = lengthCode;
						literalFrequencies[lengthCode]++;
						lengthCode -= 257;
						tokens[tokenIndex++] = length - DeflateEncoder.LengthBase[lengthCode];
						extraBits += DeflateEncoder.LengthExtraBits[lengthCode];
					}
					// Distances up to 256 index the table directly; larger ones use one slot per
					// 128, so distance 1000 uses slot 255+7 = 262.
					int distanceCode = (distance > 256) ? DeflateEncoder.DistanceCodes[255 + (distance - 1 >> 7)] : DeflateEncoder.DistanceCodes[distance];
					tokens[tokenIndex++] = distanceCode;
					distanceFrequencies[distanceCode]++;
					tokens[tokenIndex++] = distance - DeflateEncoder.DistanceBase[distanceCode];
					extraBits += DeflateEncoder.DistanceExtraBits[distanceCode];
					continue;
				}
			}
			// Reached when no match was found or fewer than three bytes remain.
			byte literal = this.window[this.strStart++];
			tokens[tokenIndex++] = literal;
			literalFrequencies[literal]++;
			this.lookahead--;
		}
	}
}
