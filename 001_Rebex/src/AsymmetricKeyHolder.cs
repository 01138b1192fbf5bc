/*
 * Bundles an algorithm id, an optional private-key algorithm and the exported public key bytes,
 * and owns that private key. Disposing the holder disposes the algorithm if one is present. After
 * disposal, PrivateKey and PublicKey throw, while AlgorithmId stays readable.
 */
using Rebex.Security.Cryptography;
using Rebex.Utils;
using System;

internal class AsymmetricKeyHolder : IDisposable
{
    private readonly Maybe<AsymmetricKeyAlgorithm> privateKey;
    private readonly ByteSegment<byte> publicKey;
    private readonly AsymmetricKeyAlgorithmId algorithmId;
    private bool disposed;

    public AsymmetricKeyHolder(AsymmetricKeyAlgorithmId algorithmId, Maybe<AsymmetricKeyAlgorithm> privateKey, ByteSegment<byte> publicKey)
    {
        // A null public key segment is refused, so PublicKey never returns one.
        if (publicKey.IsNull)
        {

            throw new ArgumentNullException("publicKey");
        }
        this.algorithmId = algorithmId;
        // A null Maybe is turned into None, so the later Switch always has a value to act on.
        this.privateKey = privateKey ?? Maybe<AsymmetricKeyAlgorithm>.None;
        this.publicKey = publicKey;
        this.disposed = false;
    }

    public AsymmetricKeyAlgorithmId AlgorithmId
    {
        get
        {
            return this.algorithmId;
        }
    }

    public Maybe<AsymmetricKeyAlgorithm> PrivateKey
    {
        get
        {
            this.RequireOpen();
            return this.privateKey;
        }
    }

    public ByteSegment<byte> PublicKey
    {
        get
        {
            this.RequireOpen();
            return this.publicKey;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {

            // Reads through the PrivateKey property, which still works because the disposed flag
            // is set only after this call returns. The None case goes to the no-op Ignore.
            this.PrivateKey.Switch(new Action<AsymmetricKeyAlgorithm>(DisposeAlgorithm), new Action(Ignore));
        }
    }

    public void Dispose()
    {
        // Dispose(true) runs only on the first call, so the private key is disposed once. Later
        // calls only set the flag again.
        do
        {
            if (!this.disposed)
            {
                this.Dispose(true);
                break;
            }
        }
        while (false);
        this.disposed = true;
    }

    protected virtual void RequireOpen()
    {
        if (this.disposed)
        {

            TlsThrowHelper.ThrowDisposed(typeof(AsymmetricKeyHolder));
        }
    }

    private static void DisposeAlgorithm(AsymmetricKeyAlgorithm algorithm)
    {
        algorithm.Dispose();
    }

    private static void Ignore()
    {
    }
}
