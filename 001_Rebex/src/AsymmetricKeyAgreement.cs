/*
 * Wraps one asymmetric key algorithm so that a shared secret can be derived from a peer's public
 * key. The wrapper owns the algorithm and disposes it along with itself, and every member throws
 * once it is disposed.
 */
using System;
using Rebex.Security.Cryptography;

internal class AsymmetricKeyAgreement : IKeyDerivation, IDisposable {
    private readonly AsymmetricKeyAlgorithm keyAlgorithm;
    private bool disposed;

    public AsymmetricKeyAgreement(AsymmetricKeyAlgorithm asymmetricKeyAlgorithm) {
        if (asymmetricKeyAlgorithm == null) {
            throw new ArgumentNullException("asymmetricKeyAlgorithm");
        }
        keyAlgorithm = asymmetricKeyAlgorithm;
        disposed = false;
    }

    public AsymmetricKeyAlgorithm KeyAlgorithm {
        get {
            ThrowIfDisposed();
            return keyAlgorithm;
        }
    }

    /// <summary>
    /// Copies the peer key into a new array and obtains a deriver for it, then disposes that
    /// deriver once its material is wrapped in a Secret.
    /// </summary>
    public Secret DeriveKey(ByteSegment<byte> peerKey, KeyDerivationParameters parameters) {
        ThrowIfDisposed();
        using (KeyMaterialDeriver deriver = KeyAlgorithm.GetKeyMaterialDeriver(peerKey.ToArray())) {
            return new Secret((ByteSegment<byte>)deriver.DeriveKeyMaterial(parameters));
        }
    }

    public void Dispose() {
        if (disposed) {
            return;
        }
        if (KeyAlgorithm != null) {
            KeyAlgorithm.Dispose();
        }
        disposed = true;
    }

    private void ThrowIfDisposed() {
        if (disposed) {
            TlsThrowHelper.ThrowDisposed(GetType());
        }
    }
}
