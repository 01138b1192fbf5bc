/*
 * GCM decryption over a MultiplierBase engine: each block is hashed as ciphertext before it is
 * decrypted (so input and output may be the same buffer); the final block computes the tag and
 * compares it with the one given by SetAuthTag, and throws, leaving the output undecrypted, when
 * they differ.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;

internal class AuthenticatedDecipherTransform : CipherTransformBase, IGcmDecryptor
{
    private readonly int tagLength;
    /// <summary>
    /// SetAuthTag sets this and a successful final block clears it, so each message needs its own
    /// tag before TransformFinalBlock.
    /// </summary>
    private byte[] expectedTag;

    public AuthenticatedDecipherTransform(MultiplierBase engine, int tagLength) : base(engine)
    {
        // The number of tag bytes compared; 16, the GCM block size, is the most allowed.
        if (tagLength < 1 || tagLength > 16)
            throw new ArgumentOutOfRangeException("tagLength");
        this.tagLength = tagLength;
    }

    public void SetAuthTag(byte[] buffer, int offset, int count)
    {
        bpsh();
        if (buffer == null)
            throw new ArgumentNullException("buffer");
        // The tag must have exactly the configured length; a shorter or longer tag is rejected.
        if (count != tagLength)
            throw new CryptographicException("Invalid authentication tag length.");
        expectedTag = new byte[count];
        Buffer.BlockCopy(buffer, offset, expectedTag, 0, count);
    }

    public override int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        bpsh();
        bpsg(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, true);
        ggrv.txgg(ggrv.ytpe, inputBuffer, inputOffset, inputCount, ggrv.ytpe);
        ggrv.txgl(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
        // Counts the ciphertext bytes; txgd receives the running total in the final block.
        ggrx += inputCount;
        return inputCount;
    }

    public override int TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        bpsh();
        if (expectedTag == null)
            throw new CryptographicException("Authentication tag is not set.");
        bpsg(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
        ggrx += inputCount;
        ggrv.txgd(ggrv.ytpe, inputBuffer, inputOffset, inputCount, ggrv.ytpe, ggrx);

        // Every one of the tagLength bytes is OR-ed in, whatever the first difference, so the time
        // taken does not depend on where the tags differ. Only the first tagLength bytes of ytpe
        // are compared, for example 12 of 16 for a 12-byte tag.
        int difference = 0;
        for (int i = 0; i < tagLength; i++)
            difference |= ggrv.ytpe[i] ^ expectedTag[i];
        if (difference != 0)
        {
            // bpsf runs on this failure path as well as after a successful check.
            bpsf();
            throw new CryptographicException("The authentication tag does not match.");
        }

        ggrv.txgl(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
        bpsf();
        expectedTag = null;
        return inputCount;
    }

    protected override void Dispose(bool disposing)
    {
        // The copied tag is wiped only when disposing and ggrw is not set.
        if (disposing && !ggrw && expectedTag != null)
            Array.Clear(expectedTag, 0, expectedTag.Length);
        base.Dispose(disposing);
    }
}
