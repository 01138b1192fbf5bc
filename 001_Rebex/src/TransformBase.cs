/*
 * Defines the in-place record transform that encryptors and decryptors share, with a no-op
 * instance for records that need no protection.
 */
using System.Security.Cryptography;

internal abstract class TransformBase
{
    /// <summary>
    /// Transforms record in place.
    /// </summary>
    /// <param name="output">Record buffer, also receiving the output</param>
    /// <param name="length">Input record length</param>
    /// <returns>Length after transformation</returns>
    public abstract int Transform(byte[] output, int length);

    public virtual ICryptoTransform CryptoTransform
    {
        get { return null; }
    }

    public virtual void ReleaseResources()
    {
    }

    /// <summary>
    /// Returns the length unchanged and leaves the buffer as it is; its CryptoTransform stays null.
    /// </summary>
    public static readonly TransformBase Passthrough = new PassthroughTransform();

    private class PassthroughTransform : TransformBase
    {
        public override int Transform(byte[] output, int length)
        {
            return length;
        }
    }
}
