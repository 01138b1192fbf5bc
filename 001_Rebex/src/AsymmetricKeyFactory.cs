/*
 * Builds key material for a named key-exchange group. GetKey looks the group up in
 * NamedGroupRegistry and then takes one of two paths. It either imports fixed Diffie-Hellman group
 * parameters or generates a key from the algorithm id and key info. It wraps the result and its
 * exported public bytes in an AsymmetricKeyHolder. Disposal only sets a flag, and GetKey checks
 * that flag first.
 */
using Rebex.Security.Cryptography;
using Rebex.Utils;
using System;


internal class AsymmetricKeyFactory : IPrivateKeyProvider, IDisposable
{
    private bool disposed;

    public AsymmetricKeyFactory()
    {
        this.disposed = false;
    }

    public AsymmetricKeyHolder GetKey(NamedGroup group)
    {
        this.ThrowIfFactoryDisposed();
        SignatureKeyInfo info = NamedGroupRegistry.GetNamedGroup(group);
        AsymmetricKeyAlgorithm algorithm = new AsymmetricKeyAlgorithm();
        AsymmetricKeyAlgorithmId algorithmId = info.Algorithm;
        // Groups whose info carries length data take the finite-field parameter path. All others
        // are generated from the algorithm id and the key info string.
        if (info.HasLengthInfo)
        {
            if (!DiffieHellmanGroups.IsSupportedGroup(group))
            {
                // The algorithm is disposed before the throw, so an unsupported group does not
                // leave it open.
                algorithm.Dispose();
                throw new Tls13Exception2("Unsupported group.");
            }
            algorithm.ImportKey(DiffieHellmanGroups.GetGroupParameters(group));
        }
        else
        {
            algorithm.GenerateKey(algorithmId, (string) info.KeyInfo);
        }
        // The holder receives the algorithm only when it has a private part; otherwise it gets
        // None, and the public-only algorithm is disposed right after its bytes are exported.
        AsymmetricKeyHolder holder = new AsymmetricKeyHolder(algorithm.Algorithm, !algorithm.PublicOnly ? ((Maybe<AsymmetricKeyAlgorithm>) algorithm) : Maybe<AsymmetricKeyAlgorithm>.None, algorithm.ExportPublicKeyBytes());
        if (algorithm.PublicOnly)
        {
            algorithm.Dispose();
        }
        return holder;
    }

    public void Dispose()
    {
        // The do/while(false) runs the release hook only on the first call; the flag is set
        // afterwards either way.
        do
        {
            if (!this.disposed)
            {
                this.ReleaseFactory(true);
                break;
            }
        }
        while (false);
        this.disposed = true;
    }

    protected void ReleaseFactory(bool disposing)
    {
    }

    protected virtual void ThrowIfFactoryDisposed()
    {
        if (this.disposed)
        {

            TlsThrowHelper.ThrowDisposed(this.GetType());
        }
    }
}
