/*
 * Keeps every byte fed to a running hash in a memory buffer and recomputes the digest over the
 * whole buffer on each update. The current digest is therefore always ready, and the context can
 * be cloned by copying the bytes. Digests of empty input are computed once per algorithm id and
 * shared through a memoized static function. Disposal releases both the buffer and the hash
 * algorithm, after which every public member throws.
 */
using System;
using System.IO;
using Rebex.Security.Cryptography;
using Rebex.Utils;

internal class BufferedHash : IHashContext, IDisposable {
    private static readonly Func<HashingAlgorithmId, MessagesHash> emptyDigests;
    private readonly HashingAlgorithmId algorithmId;
    private bool disposed;
    [ReadOnlyField]
    private MessagesHash digest;
    private HashingAlgorithm hasher;
    private MemoryStream buffer;

    /// <summary>
    /// ComputeEmptyDigest is wrapped by AsyncHelper.Memoize, so each algorithm id is hashed over
    /// empty input once and later lookups reuse that result.
    /// </summary>
    static BufferedHash() {
        emptyDigests = ComputeEmptyDigest;
        emptyDigests = AsyncHelper.Memoize<MessagesHash, HashingAlgorithmId>(emptyDigests);
    }

    public BufferedHash(HashingAlgorithmId algorithmId, HashingAlgorithm hashAlgorithm) {
        if (hashAlgorithm == null) {
            throw new ArgumentNullException("hashAlgorithm");
        }
        this.algorithmId = algorithmId;
        Hasher = hashAlgorithm;
        Buffer = new MemoryStream();
        digest = emptyDigests(algorithmId);
        disposed = false;
    }

    /// <summary>
    /// Used by Clone. It takes ownership of the copied stream and a fresh algorithm, and rehashes
    /// the copy unless the copy is empty.
    /// </summary>
    private BufferedHash(HashingAlgorithmId algorithmId, MemoryStream data) {
        this.algorithmId = algorithmId;
        Hasher = new HashingAlgorithm(algorithmId);
        Buffer = data;
        disposed = false;
        MessagesHash initial;
        if (data.Length <= 0L) {
            initial = emptyDigests(algorithmId);
        } else {
            initial = ComputeDigest();
        }
        digest = initial;
    }

    private HashingAlgorithm Hasher {
        get {
            return hasher;
        }
        set {
            hasher = value;
        }
    }

    private MemoryStream Buffer {
        get {
            return buffer;
        }
        set {
            buffer = value;
        }
    }

    public void Dispose() {
        if (disposed) {
            return;
        }
        Dispose(true);
        disposed = true;
    }

    /// <summary>
    /// Empty input returns the cached digest without rehashing. Otherwise the bytes are appended
    /// and the full buffer is hashed again, so the cost of each call grows with the total data
    /// seen.
    /// </summary>
    public virtual MessagesHash Update(ByteSegment<byte> data) {
        EnsureNotDisposed();
        ByteSegment<byte> segment = data.Normalize();
        if (data.IsEmpty) {
            return digest;
        }
        Buffer.Write(segment.Array, segment.Offset, segment.Count);
        digest = ComputeDigest();
        return digest;
    }

    public MessagesHash EmptyDigest {
        get {
            EnsureNotDisposed();
            return emptyDigests(Algorithm);
        }
    }

    public IHashContext Clone() {
        EnsureNotDisposed();
        MemoryStream copy = new MemoryStream();
        // Position is saved and restored because CopyTo reads from the current position, and later
        // writes in Update continue from it.
        long position = Buffer.Position;
        Buffer.Position = 0L;
        Buffer.CopyTo(copy);
        Buffer.Position = position;
        return new BufferedHash(Algorithm, copy);
    }

    public virtual MessagesHash Digest {
        get {
            EnsureNotDisposed();
            return digest;
        }
    }

    public HashingAlgorithmId Algorithm {
        get {
            EnsureNotDisposed();
            return algorithmId;
        }
    }

    public NonNegativeValue State {
        get {
            EnsureNotDisposed();
            return HashingAlgorithmExtensions.GetHashInfo(Hasher);
        }
    }

    protected virtual void Dispose(bool disposing) {
        if (disposing) {
            Buffer.Dispose();
            Hasher.Dispose();
        }
    }

    protected void EnsureNotDisposed() {
        if (disposed) {
            TlsThrowHelper.ThrowDisposed(GetType());
        }
    }

    private static MessagesHash ComputeEmptyDigest(HashingAlgorithmId algorithmId) {
        using (HashingAlgorithm hashAlgorithm = new HashingAlgorithm(algorithmId)) {
            return new MessagesHash((ByteSegment<byte>)hashAlgorithm.ComputeHash(TlsConstants.EmptyBytes), algorithmId);
        }
    }

    private MessagesHash ComputeDigest() {
        // GetBuffer returns the stream's backing array, which may be larger than the data written,
        // so only the first Length bytes are hashed.
        byte[] data = Buffer.GetBuffer();
        byte[] hash = Hasher.ComputeHash(data, 0, (int)Buffer.Length);
        return new MessagesHash((ByteSegment<byte>)hash, Algorithm);
    }
}
