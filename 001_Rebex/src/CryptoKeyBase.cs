/*
 * Abstract base for private keys: subclasses provide signing, verification, decryption and export,
 * and the base handles disposal. Dispose and the finalizer both go through one guarded path, so
 * unmanaged resources are released at most once. ThrowIfDisposed lets subclasses reject calls
 * after that.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

internal abstract class CryptoKeyBase : IDisposable
{
    private bool disposed = false;

    public abstract PrivateKeyInfo GetPrivateKeyInfo(bool includePublicKey);

    public abstract CspParameters GetCspParameters();

    public abstract bool VerifySignature(SignVerifyParameters parameters);

    public abstract byte[] CreateSignature(byte[] hash, SignVerifyParameters parameters);

    public abstract bool VerifySignature(EncryptionParameters parameters);

    public abstract byte[] Decrypt(byte[] data, EncryptionParameters parameters);

    protected void ThrowIfDisposed()
    {
        if (this.disposed)
        {
            throw new CryptographicException("Key has been disposed.");
        }
    }

    protected abstract void ReleaseUnmanaged();

    ~CryptoKeyBase()
    {
        DisposeCore();
    }

    public void Dispose()
    {
        DisposeCore();
        // Resources are already released at this point, so the finalizer is skipped.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The flag is set only after ReleaseUnmanaged returns, so if it throws, the key stays
    /// undisposed and a later call will try again.
    /// </summary>
    private void DisposeCore()
    {
        if (!this.disposed)
        {
            ReleaseUnmanaged();
            this.disposed = true;
        }
    }

    protected CryptoKeyBase()
    {
    }

}
