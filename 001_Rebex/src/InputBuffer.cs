/*
 * Checks the two-byte zlib header at the start of deflate input before handing each chunk to
 * SetInputCore. A lone first byte is held in pendingHeaderByte and prepended to the next chunk, so
 * the header test always sees two bytes. A bad header or a non-deflate method fires an optional
 * callback and turns off zlib header and Adler-32 handling, but the data is still passed on.
 */
using System;

using System.IO.Compression;

using Rebex;
using Rebex.IO.Compression;


internal class InputBuffer :
	
	CompressorBase,
	IDeflateCompressor,
	ICompressor
{
	/// <summary>
	/// Holds the first header byte when a chunk of exactly one byte arrives while a header is still
	/// expected.
	/// </summary>
	private byte? pendingHeaderByte;
	private readonly Action readingCorruptStreamCallback;
	private readonly Action unsupportedMethodCallback;
	
    public InputBuffer(Action corruption, Action unsupportedMethod)
	{
        this.readingCorruptStreamCallback = corruption;
		this.unsupportedMethodCallback = unsupportedMethod;
    }

	#region ICompressor Members

	public void SetInput(byte[] input, int offset, int count, CipherFlags flag)
    {
        BeginSetInput(input, offset, count, flag);
        // Every branch returns or breaks on the first pass, so break here means go on to
        // SetInputCore.
        while (true)
        {
            // Empty input returns before SetInputCore, so any held byte stays pending.
            if (count == 0)
            {
                return;
            }
            if (!ExpectingHeader)
            {
                break;
            }
            byte[] newInput;
            if (pendingHeaderByte != null)
            {
                // Example: a held byte plus a 3-byte chunk gives a 4-byte array read from offset
                // 0, so count is at least 2 afterwards.
                newInput = new byte[count + 1];
                newInput[0] = pendingHeaderByte.Value;
                pendingHeaderByte = null;
                Buffer.BlockCopy(input, offset, newInput, 1, count);
                input = newInput;
                offset = 0;
                count += 1;
            }
            else
            {
                if (count < 2)
                {
                    pendingHeaderByte = input[offset];
                    return;
                }
            }

            if (!CompressorBase.IsZLibHeader(input[offset], input[offset + 1]))
            {
                if (this.readingCorruptStreamCallback != null)
                    this.readingCorruptStreamCallback();
                hasZlibHeader = verifyAdler32 = false;
                break;
            }
            if (!CompressorBase.IsZLibDeflateMethod(input[offset]))
            {
                if (this.unsupportedMethodCallback != null)
                    this.unsupportedMethodCallback();
                hasZlibHeader = verifyAdler32 = false;
                break;
            }
            break;
        }

        SetInputCore(input, offset, count, flag);
    }
    #endregion
}
