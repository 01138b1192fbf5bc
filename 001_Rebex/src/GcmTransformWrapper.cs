/*
 * Adds IV, auth-tag and per-record nonce handling on top of GcmCipherBase for one GCM encryptor,
 * which is also kept directly for reading the tag.
 */
using System;
using Rebex.Security.Cryptography;

internal class GcmTransformWrapper : GcmCipherBase, IClientMacStream, IServerMacStream, IMacStream, ICipherStream, IDisposable {
    private readonly IGcmEncryptor encryptor;

    public GcmTransformWrapper(IGcmEncryptor encryptor) : base(encryptor) {
        this.encryptor = encryptor;
    }

    /// <summary>
    /// Both Complete overloads check their argument and then pass its bytes to ApplyIv.
    /// </summary>
    public void Complete(InitializationVector iv) {
        EnsureNotDisposed();
        iv.ThrowIfNotInitialized();
        ApplyIv((ByteSegment<byte>)iv);
    }

    public void Complete(CipherKey key) {
        EnsureNotDisposed();
        key.ThrowIfInvalid();
        ApplyIv((ByteSegment<byte>)key);
    }

    public AeadAuthTag GetAuthTag() {
        EnsureNotDisposed();
        // The tag buffer is sized from Cipher. The same value is passed to AeadAuthTag along with
        // the bytes copied from the encryptor.
        ByteSegment<byte> tag = ArrayExtensions.ToSlice<byte>(new byte[(int)Cipher]);
        encryptor.CopyAuthTagTo(tag.Array, tag.Offset);
        return new AeadAuthTag(tag, Cipher);
    }

    public void SetNonce(IRecordState state) {
        EnsureNotDisposed();
        Counter = CounterNonce.ApplyCounter(Iv, Counter, state.SequenceNumber);
        IGcmTransform transform = Transform;
        ByteSegment<byte> counter = Counter;
        transform.SetIV(counter.ToArray());
    }
}
