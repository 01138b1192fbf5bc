/*
 * Common part of the managed GCM transforms over a MultiplierBase engine (ggrv): the IV and the
 * additional data wait until the first block of a message, which starts the engine; ggrx counts
 * the message's bytes; bpsf ends the message, so the next one needs a new IV.
 */
using System;
using System.Security.Cryptography;

internal abstract class CipherTransformBase : IDisposable
{
    /// <summary>
    /// The GCM engine.
    /// </summary>
    protected readonly MultiplierBase ggrv;

    /// <summary>
    /// Bytes transformed in the current message.
    /// </summary>
    protected long ggrx;

    /// <summary>
    /// Set once the instance is disposed.
    /// </summary>
    protected bool ggrw;

    private byte[] iv;
    private byte[] authData;
    private bool started;

    protected CipherTransformBase(MultiplierBase engine)
    {
        if (engine == null)
            throw new ArgumentNullException("engine");
        ggrv = engine;
    }

    public virtual void SetIV(byte[] iv)
    {
        bpsh();
        if (iv == null)
            throw new ArgumentNullException("iv");
        this.iv = (byte[])iv.Clone();
        started = false;
    }

    public virtual void SetAuthData(byte[] data)
    {
        bpsh();
        authData = data == null ? null : (byte[])data.Clone();
        started = false;
    }

    public abstract int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

    public abstract int TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

    /// <summary>
    /// Throws when the instance is disposed.
    /// </summary>
    protected void bpsh()
    {
        if (ggrw)
            throw new ObjectDisposedException(GetType().Name);
    }

    /// <summary>
    /// Checks the buffers and starts the message on its first block.
    /// </summary>
    protected void bpsg(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, bool isBlock)
    {
        if (inputBuffer == null)
            throw new ArgumentNullException("inputBuffer");
        if (outputBuffer == null)
            throw new ArgumentNullException("outputBuffer");
        if (inputOffset < 0 || inputCount < 0 || inputOffset + inputCount > inputBuffer.Length)
            throw new ArgumentOutOfRangeException("inputCount");
        if (outputOffset < 0 || outputOffset + inputCount > outputBuffer.Length)
            throw new ArgumentOutOfRangeException("outputOffset");
        if (isBlock && (inputCount % 16) != 0)
            throw new CryptographicException("Only whole blocks may precede the final block.");

        if (!started)
        {
            if (iv == null)
                throw new CryptographicException("The IV is not set.");
            ggrv.Start(iv, authData);
            ggrx = 0;
            started = true;
        }
    }

    /// <summary>
    /// Ends the message; the next one needs a new IV.
    /// </summary>
    protected void bpsf()
    {
        started = false;
        iv = null;
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing && !ggrw)
            ggrv.Dispose();
        ggrw = true;
    }
}
