/*
 * Turns KeyDerivationRequest and KeyDerivationInput values into secrets by delegating to
 * SecretDeriver and Hkdf. It holds no state other than the disposed flag, which makes each method
 * throw after Dispose.
 */
using System;
using Rebex.Security.Cryptography;

internal class KeyDerivationService : IPrfProvider, IDisposable {
    private bool disposed;

    public KeyDerivationService() {
        disposed = false;
    }

    public Secret ComputePrf(KeyDerivationRequest request) {
        ThrowIfDisposed();
        return SecretDeriver.DeriveSecret(request.Key, request.Salt, request.OutputHash, request.HashAlgorithm);
    }

    public Secret ComputeVerifyData(KeyDerivationRequest request) {
        ThrowIfDisposed();
        return SecretDeriver.ExpandLabel(request.Key, request.Salt, request.Info, request.Length, request.HashAlgorithm);
    }

    public PseudoRandomKey ComputeMasterSecret(KeyDerivationInput input) {
        ThrowIfDisposed();
        // The callback computes HMAC with input.Hash, setting its key mode and key on each
        // invocation. That shared algorithm object therefore stays keyed with the last key after
        // the call.
        return Hkdf.Extract((ByteSegment<byte>)input.Secret, input.Info, input.Length, (key, data) => {
            HashingAlgorithm hash = input.Hash;
            hash.KeyMode = HashingAlgorithmKeyMode.HMAC;
            hash.SetKey(key.ToArray());
            return (ByteSegment<byte>)hash.ComputeHash(data.ToArray());
        });
    }

    public void Dispose() {
        if (disposed) {
            return;
        }
        disposed = true;
    }

    protected void OnDispose(bool disposing) {
    }

    protected virtual void ThrowIfDisposed() {
        if (disposed) {
            TlsThrowHelper.ThrowDisposed(GetType());
        }
    }
}
