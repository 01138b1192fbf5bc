/*
 * The GCM engine over a block cipher's encryptor (AES-ECB): H = E(0), the counter-mode keystream
 * from J0, and GHASH with the GF(2^128) multiplication by H that subclasses provide (ProcessBlock,
 * by tables or bit by bit). A message starts with Start(iv, authData): J0 from the IV, the
 * additional data hashed; txgl encrypts in counter mode, txgg hashes ciphertext, txgd hashes the
 * last of it and the lengths and leaves the tag, GHASH xor E(J0), in ytpe. ytpd stays true until
 * that tag exists.
 */
using System;
using System.Security.Cryptography;

internal abstract class MultiplierBase : IDisposable
{
    private const int BlockSize = 16;

    /// <summary>
    /// The hash key H = E(0^128).
    /// </summary>
    protected readonly byte[] dyis;

    /// <summary>
    /// Working block of the table multipliers.
    /// </summary>
    protected readonly byte[] dyiy;

    /// <summary>
    /// Set once the instance is disposed.
    /// </summary>
    protected bool dyio;

    /// <summary>
    /// The running GHASH value; after txgd, the full tag.
    /// </summary>
    internal readonly byte[] ytpe;

    /// <summary>
    /// True while the tag of the current message is not available.
    /// </summary>
    internal bool ytpd;

    private readonly ICryptoTransform cipher;
    private readonly byte[] counter;
    private readonly byte[] keyStream;
    private readonly byte[] encryptedJ0;
    private readonly byte[] pending;
    private int keyStreamUsed;
    private int pendingCount;
    private long authDataLength;

    protected MultiplierBase(ICryptoTransform cipher)
    {
        if (cipher == null)
            throw new ArgumentNullException("cipher");
        this.cipher = cipher;
        dyis = new byte[BlockSize];
        dyiy = new byte[BlockSize];
        ytpe = new byte[BlockSize];
        counter = new byte[BlockSize];
        keyStream = new byte[BlockSize];
        encryptedJ0 = new byte[BlockSize];
        pending = new byte[BlockSize];
        cipher.TransformBlock(new byte[BlockSize], 0, BlockSize, dyis, 0);
        ytpd = true;
    }

    /// <summary>
    /// Multiplies one block by H: output = input * H.
    /// </summary>
    protected abstract void ProcessBlock(byte[] input, byte[] output);

    /// <summary>
    /// Starts a message: derives J0 from the IV and hashes the additional data.
    /// </summary>
    internal void Start(byte[] iv, byte[] authData)
    {
        if (iv == null || iv.Length == 0)
            throw new CryptographicException("The IV is not set.");

        if (iv.Length == 12)
        {
            Buffer.BlockCopy(iv, 0, counter, 0, 12);
            counter[12] = 0;
            counter[13] = 0;
            counter[14] = 0;
            counter[15] = 1;
        }
        else
        {
            // J0 = GHASH(IV padded, 0^64, bit length of IV)
            Array.Clear(ytpe, 0, BlockSize);
            pendingCount = 0;
            Absorb(iv, 0, iv.Length);
            FlushPending();
            AbsorbLengths(0, iv.Length);
            Buffer.BlockCopy(ytpe, 0, counter, 0, BlockSize);
        }
        cipher.TransformBlock(counter, 0, BlockSize, encryptedJ0, 0);
        keyStreamUsed = BlockSize;

        Array.Clear(ytpe, 0, BlockSize);
        pendingCount = 0;
        authDataLength = 0;
        if (authData != null && authData.Length > 0)
        {
            Absorb(authData, 0, authData.Length);
            FlushPending();
            authDataLength = authData.Length;
        }
        ytpd = true;
    }

    /// <summary>
    /// Counter-mode encryption (or decryption) of count bytes.
    /// </summary>
    internal void txgl(byte[] input, int inputOffset, byte[] output, int outputOffset, int count)
    {
        if (input == output && outputOffset > inputOffset && outputOffset < inputOffset + count)
        {
            // the output overlaps the input further on: work from a copy of the input
            byte[] copy = new byte[count];
            Buffer.BlockCopy(input, inputOffset, copy, 0, count);
            input = copy;
            inputOffset = 0;
        }

        for (int i = 0; i < count; i++)
        {
            if (keyStreamUsed == BlockSize)
            {
                IncrementCounter();
                cipher.TransformBlock(counter, 0, BlockSize, keyStream, 0);
                keyStreamUsed = 0;
            }
            output[outputOffset + i] = (byte)(input[inputOffset + i] ^ keyStream[keyStreamUsed++]);
        }
    }

    /// <summary>
    /// Hashes count bytes of ciphertext into the GHASH value state and stores it in output.
    /// </summary>
    internal void txgg(byte[] state, byte[] data, int offset, int count, byte[] output)
    {
        if (state != ytpe)
            Buffer.BlockCopy(state, 0, ytpe, 0, BlockSize);
        Absorb(data, offset, count);
        if (output != ytpe)
            Buffer.BlockCopy(ytpe, 0, output, 0, BlockSize);
    }

    /// <summary>
    /// Hashes the last count bytes of ciphertext and the lengths (additional data and
    /// totalCount bytes of ciphertext), and stores the tag in output.
    /// </summary>
    internal void txgd(byte[] state, byte[] data, int offset, int count, byte[] output, long totalCount)
    {
        if (state != ytpe)
            Buffer.BlockCopy(state, 0, ytpe, 0, BlockSize);
        Absorb(data, offset, count);
        FlushPending();
        AbsorbLengths(authDataLength, totalCount);
        txgc(ytpe, 0, encryptedJ0, 0, output, 0);
        if (output != ytpe)
            Buffer.BlockCopy(output, 0, ytpe, 0, BlockSize);
        ytpd = false;
    }

    /// <summary>
    /// output = a xor b, one block.
    /// </summary>
    protected static void txgc(byte[] a, int offsetA, byte[] b, int offsetB, byte[] output, int offset)
    {
        for (int i = 0; i < BlockSize; i++)
            output[offset + i] = (byte)(a[offsetA + i] ^ b[offsetB + i]);
    }

    /// <summary>
    /// output = X * x in GCM's bit order (a right shift, reduced by R = 0xE1 || 0^120).
    /// </summary>
    protected static void txgh(byte[] X, int offsetX, byte[] output, int offset)
    {
        bool carry = (X[offsetX + BlockSize - 1] & 1) != 0;
        for (int i = BlockSize - 1; i > 0; i--)
            output[offset + i] = (byte)((X[offsetX + i] >> 1) | (X[offsetX + i - 1] << 7));
        output[offset] = (byte)(X[offsetX] >> 1);
        if (carry)
            output[offset] ^= 0xE1;
    }

    /// <summary>
    /// output = X * x^2.
    /// </summary>
    protected static void txgi(byte[] X, int offsetX, byte[] output, int offset)
    {
        txgh(X, offsetX, output, offset);
        txgh(output, offset, output, offset);
    }

    /// <summary>
    /// output = X * x^4.
    /// </summary>
    protected static void txgj(byte[] X, int offsetX, byte[] output, int offset)
    {
        txgi(X, offsetX, output, offset);
        txgi(output, offset, output, offset);
    }

    /// <summary>
    /// output = X * x^8.
    /// </summary>
    protected static void txgk(byte[] X, int offsetX, byte[] output, int offset)
    {
        txgj(X, offsetX, output, offset);
        txgj(output, offset, output, offset);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing && !dyio)
        {
            Array.Clear(dyis, 0, BlockSize);
            Array.Clear(dyiy, 0, BlockSize);
            Array.Clear(ytpe, 0, BlockSize);
            Array.Clear(keyStream, 0, BlockSize);
            Array.Clear(encryptedJ0, 0, BlockSize);
            cipher.Dispose();
        }
        dyio = true;
    }

    private void Absorb(byte[] data, int offset, int count)
    {
        while (count > 0)
        {
            int take = Math.Min(BlockSize - pendingCount, count);
            Buffer.BlockCopy(data, offset, pending, pendingCount, take);
            pendingCount += take;
            offset += take;
            count -= take;
            if (pendingCount == BlockSize)
                HashPending();
        }
    }

    private void FlushPending()
    {
        if (pendingCount == 0)
            return;
        Array.Clear(pending, pendingCount, BlockSize - pendingCount);
        HashPending();
    }

    private void HashPending()
    {
        txgc(ytpe, 0, pending, 0, ytpe, 0);
        ProcessBlock(ytpe, ytpe);
        pendingCount = 0;
    }

    private void AbsorbLengths(long firstLength, long secondLength)
    {
        WriteBitLength(pending, 0, firstLength);
        WriteBitLength(pending, 8, secondLength);
        pendingCount = BlockSize;
        HashPending();
    }

    private static void WriteBitLength(byte[] buffer, int offset, long byteLength)
    {
        ulong bits = (ulong)byteLength << 3;
        for (int i = 7; i >= 0; i--)
        {
            buffer[offset + i] = (byte)bits;
            bits >>= 8;
        }
    }

    private void IncrementCounter()
    {
        // inc32: the last four bytes, big-endian, modulo 2^32
        for (int i = BlockSize - 1; i >= BlockSize - 4; i--)
        {
            if (++counter[i] != 0)
                break;
        }
    }
}
