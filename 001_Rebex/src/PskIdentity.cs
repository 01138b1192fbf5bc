using System;
using Rebex.Utils;

internal struct PskIdentity : IEquatable<PskIdentity>
{
    public bool
    IsInitialized
    {
        get
        {
            return isInitialized;
        }
    }

    public ByteSegment<byte>
    Identity
    {
        get
        {
            return identityBytes;
        }
    }

    public uint
    ObfuscatedTicketAge
    {
        get
        {
            return ticketAge;
        }
    }

    /// <summary>
    /// The largest length that fits the two-byte prefix, so the ushort cast in WriteTo cannot
    /// truncate.
    /// </summary>
    public const int MaxIdentityLength = 65535;

    public const int MinIdentityLength = 1;

    [ReadOnlyFieldAttribute]
    private bool isInitialized;

    [ReadOnlyFieldAttribute]
    private ByteSegment<byte> identityBytes;

    [ReadOnlyFieldAttribute]
    private uint ticketAge;

    public PskIdentity(ByteSegment<byte>
        identity, uint
        obfuscatedTicketAge) : this()
    {
        // An empty identity is rejected, as is a null one. A parsed zero-length identity therefore
        // fails here.
        if (identity.IsNull || identity.Count > MaxIdentityLength || identity.Count < MinIdentityLength)
        {
            throw new ArgumentException("identity");
        }

        identityBytes = identity; ticketAge = obfuscatedTicketAge;
        isInitialized = true;
    }

    public
    bool Equals(PskIdentity
        other)
    {
        return Identity.Equals(other.Identity) && ObfuscatedTicketAge == other.ObfuscatedTicketAge;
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

        return obj is PskIdentity && Equals((PskIdentity)obj);
    }

    public override
    int GetHashCode()
    {
        unchecked
        {
            // The ticket age is cast to int so it can be XORed into the hash. unchecked keeps the
            // multiply by 397 from throwing.
            return (Identity.GetHashCode() * 397) ^ (int)ObfuscatedTicketAge;
        }
    }

    public int GetSerializedLength()
    {
        EnsureInitialized();

        // For example, a 10-byte identity serializes to 2 + 10 + 4 = 16 bytes.
        return sizeof(ushort) + identityBytes.Count + sizeof(uint);
    }

    public static PskIdentity Read(IBinaryReader
        bigEndianDataReader)
    {
        if (bigEndianDataReader == null)
        {
            throw new ArgumentNullException("bigEndianDataReader");
        }

        ushort length = bigEndianDataReader.ReadUInt16();
        // The age is read only after the identity bytes, matching the field order WriteTo uses.
        ByteSegment<byte> identity = ReaderExtensions.ReadBytesOrEmpty(bigEndianDataReader, length);
        uint obfuscatedTicketAge = bigEndianDataReader.ReadUInt32();

        return new PskIdentity(identity, obfuscatedTicketAge);
    }

    public void WriteTo(ByteWriter
        stream)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }

        EnsureInitialized();

        stream.WriteUInt16((ushort)identityBytes.Count);
        ByteWriterExtensions.WriteBytes(stream, identityBytes);
        stream.WriteUInt32(ticketAge);
    }

    private void EnsureInitialized()
    {
        if (IsInitialized)
        {
            return;
        }

        TlsThrowHelper.ThrowInvalidState<PskIdentity>();
    }
}
