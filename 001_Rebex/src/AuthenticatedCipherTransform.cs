/*
 * Transforms data through ggrv.txgl, feeds the transformed bytes into ggrv.ytpe and keeps the
 * running byte count in ggrx. TransformFinalBlock passes that count to txgd, copies the first
 * tagLength bytes of ytpe into authTag and calls bpsf.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;

internal partial class AuthenticatedCipherTransform : CipherTransformBase, IGcmEncryptor
{
    private readonly int tagLength;
    private readonly byte[] authTag;

    public int CopyAuthTagTo(byte[] outputBuffer, int outputOffset)
    {
        bpsh();
        // Throws while ggrv.ytpd is true. Otherwise it copies all of authTag and returns
        // authTag.Length.
        if (ggrv.ytpd)
            throw new InvalidOperationException("Authentication tag is not available yet.");
        authTag.CopyTo(outputBuffer, outputOffset);
        return authTag.Length;
    }

    public override int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer,
        int outputOffset)
    {
        bpsh();
        bpsg(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, true);
        ggrv.txgl(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
        ggrx += inputCount;

        // Reads outputBuffer, so ytpe takes in the bytes txgl just wrote, not the input.
        ggrv.txgg(ggrv.ytpe, outputBuffer, outputOffset, inputCount, ggrv.ytpe);
        return inputCount;
    }

    public override int TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer,
        int outputOffset)
    {
        bpsh();
        bpsg(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
        ggrv.txgl(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
        ggrx += inputCount;

        // The total in ggrx already includes this final count, because the addition runs first.
        ggrv.txgd(ggrv.ytpe, outputBuffer, outputOffset, inputCount, ggrv.ytpe, ggrx);
        CopyTagFrom(ggrv.ytpe, authTag, tagLength);

        bpsf();

        return inputCount;
    }

    protected void CopyTagFrom(byte[] source, byte[] destination, int count)
    {
        Buffer.BlockCopy(source, 0, destination, 0, count);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !ggrw)
        {
            // Clears the tag bytes unless ggrw is set.
            Array.Clear(authTag, 0, authTag.Length);
        }

        base.Dispose(disposing);
    }
}
