/*
 * Maps the five supported TLS 1.3 cipher suites to a hash algorithm and hands out fresh
 * BufferedHash contexts for them. Two dictionaries keyed by suite are filled side by side: one
 * holds a factory per suite and the other holds only the algorithm id. Both must list the same
 * suites for CreateHash, IsAvailable and GetAlgorithmId to agree. Each hash context or algorithm
 * returned is newly built, so the caller owns and disposes it.
 */
using System;
using System.Collections.Generic;
using Rebex.Security.Cryptography;

internal class HashServiceFactory : IHashProvider2, IDisposable {
    private const string UnsupportedSuiteMessage = "Could not create Hash service. Unsupported cipher suite {0}.";
    private readonly Dictionary<CipherSuite2, Func<IHashContext>> hashFactories;
    private readonly Dictionary<CipherSuite2, HashingAlgorithmId> hashAlgorithms;
    private bool disposed;

    public HashServiceFactory() {
        Dictionary<CipherSuite2, Func<IHashContext>> factories = new Dictionary<CipherSuite2, Func<IHashContext>>();
        // Only Aes256GcmSha384 uses SHA-384; the other four suites use SHA-256.
        factories.Add(CipherSuite2.Aes128Ccm8Sha256, () => CreateBufferedHash(HashingAlgorithmId.SHA256));
        factories.Add(CipherSuite2.Aes128CcmSha256, () => CreateBufferedHash(HashingAlgorithmId.SHA256));
        factories.Add(CipherSuite2.Aes128GcmSha256, () => CreateBufferedHash(HashingAlgorithmId.SHA256));
        factories.Add(CipherSuite2.Aes256GcmSha384, () => CreateBufferedHash(HashingAlgorithmId.SHA384));
        factories.Add(CipherSuite2.ChaCha20Poly1305Sha256, () => CreateBufferedHash(HashingAlgorithmId.SHA256));
        hashFactories = factories;
        Dictionary<CipherSuite2, HashingAlgorithmId> algorithms = new Dictionary<CipherSuite2, HashingAlgorithmId>();
        algorithms.Add(CipherSuite2.Aes128Ccm8Sha256, HashingAlgorithmId.SHA256);
        algorithms.Add(CipherSuite2.Aes128CcmSha256, HashingAlgorithmId.SHA256);
        algorithms.Add(CipherSuite2.Aes128GcmSha256, HashingAlgorithmId.SHA256);
        algorithms.Add(CipherSuite2.Aes256GcmSha384, HashingAlgorithmId.SHA384);
        algorithms.Add(CipherSuite2.ChaCha20Poly1305Sha256, HashingAlgorithmId.SHA256);
        hashAlgorithms = algorithms;
        disposed = false;
    }

    public IHashContext CreateHash(CipherSuite2 suite) {
        ThrowIfDisposed();
        Func<IHashContext> factory;
        // An unknown suite raises Tls13Exception, with the suite named in the message, rather than
        // returning null.
        if (!hashFactories.TryGetValue(suite, out factory)) {
            throw new Tls13Exception(string.Format(UnsupportedSuiteMessage, suite));
        }
        return factory();
    }

    /// <summary>
    /// Skips the suite tables and builds a context for whatever algorithm id is given.
    /// </summary>
    public IHashContext CreateHash(HashingAlgorithmId algorithmId) {
        ThrowIfDisposed();
        return new BufferedHash(algorithmId, new HashingAlgorithm(algorithmId));
    }

    public bool IsAvailable(CipherSuite2 suite) {
        ThrowIfDisposed();
        return hashFactories.ContainsKey(suite);
    }

    public HashingAlgorithm GetAlgorithm(HashingAlgorithmId algorithmId) {
        ThrowIfDisposed();
        return CreateAlgorithm(algorithmId);
    }

    public HashingAlgorithmId GetAlgorithmId(CipherSuite2 suite) {
        ThrowIfDisposed();
        // Unlike CreateHash, an unknown suite here surfaces as the dictionary's
        // KeyNotFoundException.
        return hashAlgorithms[suite];
    }

    public void Dispose() {
        if (disposed) {
            return;
        }
        ReleaseFactories(true);
        disposed = true;
    }

    /// <summary>
    /// Clears only the factory table. hashAlgorithms keeps its entries, though ThrowIfDisposed
    /// blocks access to both afterwards.
    /// </summary>
    protected void ReleaseFactories(bool disposing) {
        if (disposing) {
            hashFactories.Clear();
        }
    }

    protected virtual void ThrowIfDisposed() {
        if (disposed) {
            TlsThrowHelper.ThrowDisposed(GetType());
        }
    }

    /// <summary>
    /// Each call creates a new algorithm, which the returned BufferedHash holds and disposes with
    /// itself.
    /// </summary>
    private static IHashContext CreateBufferedHash(HashingAlgorithmId algorithmId) {
        HashingAlgorithm hashAlgorithm = CreateAlgorithm(algorithmId);
        return new BufferedHash(algorithmId, hashAlgorithm);
    }

    private static HashingAlgorithm CreateAlgorithm(HashingAlgorithmId algorithmId) {
        HashingAlgorithm result = new HashingAlgorithm(algorithmId);
        return result;
    }
}
