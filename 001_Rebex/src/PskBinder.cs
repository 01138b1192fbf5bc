/*
 * Holds one TLS 1.3 PSK binder: an opaque byte string of 32 to 255 bytes. The wire form is one
 * length byte followed by the binder bytes, and Read and WriteTo both use that layout. The
 * constructor enforces the length range, and the serializing members refuse a default
 * (uninitialized) instance.
 */
using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct PskBinder : IEquatable<PskBinder>
{
    public ByteSegment<byte>
    Binder
    {
        get
        {
            return binder;
        }
    }

    public bool
    IsInitialized
    {
        get
        {
            return isInitialized;
        }
    }

    /// <summary>
    /// The upper bound matches the single length byte used on the wire, so the cast to byte in
    /// WriteTo cannot truncate.
    /// </summary>
    public const int MaxBinderLength = 255;

    public const int MinBinderLength = 32; // SHA-256 hash length is a minimum

    [ReadOnlyFieldAttribute]
    private bool isInitialized;

    [ReadOnlyFieldAttribute]
    private ByteSegment<byte> binder;

    public PskBinder(ByteSegment<byte>
        value) : this()
    {
        // The range check also applies to parsed data. A binder read with a declared length of 20,
        // for example, is rejected here with ArgumentException.
        if (value.IsNull || value.Count < MinBinderLength || value.Count > MaxBinderLength)
        {
            throw new ArgumentException("value");
        }

        binder = value;
        isInitialized = true;
    }

    public
    bool Equals(PskBinder
        other)
    {
        return Binder.Equals(other.Binder);
    }

    // We must overload the Object.Equals method.
    public override
    bool Equals(object
        obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        return obj is PskBinder && Equals((PskBinder)obj);
    }

    public override
    int GetHashCode()
    {
        return Binder.GetHashCode();
    }

    public int GetSerializedLength()
    {
        EnsureInitialized();

        // For example, a 32-byte binder serializes to 33 bytes, with one byte for the length.
        return sizeof(byte) + Binder.Count;
    }

    public void WriteTo(ByteWriter
        packetStream)
    {
        if (packetStream == null)
        {
            throw new ArgumentNullException("packetStream");
        }

        EnsureInitialized();

        // binder length (one byte) and binder data (up to 2^8 - 1 bytes)
        packetStream.WriteByte((byte)binder.Count);
        ByteWriterExtensions.WriteBytes(packetStream, binder);
    }

    public static
    PskBinder Read(IBinaryReader
        bigEndianDataReader)
    {
        if (bigEndianDataReader == null)
        {
            throw new ArgumentNullException("bigEndianDataReader");
        }

        byte length = bigEndianDataReader.ReadByte();
        // No size check happens here, because the constructor call right after applies the 32 to
        // 255 byte rule.
        ByteSegment<byte> binderData = ReaderExtensions.ReadBytesOrEmpty(bigEndianDataReader, length);

        return new PskBinder(binderData);
    }

    private void EnsureInitialized()
    {
        if (IsInitialized)
        {
            return;
        }

        TlsThrowHelper.ThrowInvalidState<PskBinder>();
    }
}
