/*
 * Hands out random bytes from the Rebex CryptoHelper on request and refuses once disposed.
 * Disposal releases nothing beyond setting the flag.
 */
using Rebex.Security.Cryptography;
using Rebex.Utils;
using System;

internal class RandomBytesSource : IRandomSource, IDisposable
{
    private bool disposed;

    public ByteSegment<byte> GenerateBytes(int numberOfBytes)
    {
        this.ThrowIfSourceDisposed();
        // Zero or negative counts are rejected before any bytes are requested.
        if (numberOfBytes <= 0)
        {
            throw new ArgumentOutOfRangeException("numberOfBytes");
        }
        return Rebex.Security.Cryptography.CryptoHelper.GetRandomBytes(numberOfBytes);
    }

    public void Dispose()
    {
        // The release hook runs only on the first Dispose; the flag is set on every call.
        do
        {
            if (!this.disposed)
            {
                this.ReleaseHandles(true);
                break;
            }
        }
        while (false);
        this.disposed = true;
    }

    protected void ReleaseHandles(bool disposing)
    {
    }

    protected virtual void ThrowIfSourceDisposed()
    {
        if (this.disposed)
        {

            TlsThrowHelper.ThrowDisposed(this.GetType());
        }
    }
}
