/*
 * Defines three value types that wrap byte segments: an encrypted record with fixed header values,
 * a key material triple of two segments around a content type, and a protocol fragment with kind,
 * version and body. Their fields are assigned only in constructors. In each type, equality
 * compares the stored fields, and the hash code combines the same fields.
 */
using System;
using System.Linq;
using Rebex;
using Rebex.Utils;

internal struct EncryptedRecord : System.IEquatable<EncryptedRecord>
{
    [ReadOnlyField]
    private ByteSegment<byte> payload;
    public EncryptedRecord(ByteSegment<byte> encryptedRecord)
    {
        // The comparison against a null array rejects a segment with no backing array before it is
        // stored.
        if (encryptedRecord == (byte[])null)
            throw new System.ArgumentNullException("encryptedRecord");
        this.payload = encryptedRecord;
    }
    /// <summary>
    /// The content type and version below are constants, not read from the payload, so every
    /// encrypted record reports application data over TLS 1.2.
    /// </summary>
    public ContentType2 ContentType
    {
        get
        {
            return ContentType2.ApplicationData2;
        }
    }
    public ProtocolVersion RecordVersion
    {
        get
        {
            return ProtocolVersion.Tls12;
        }
    }
    public ushort Length
    {
        get
        {
            // The cast keeps only the low 16 bits of Count, so the reported length is exact only
            // for payloads of at most 65535 bytes.
            ByteSegment<byte> payload = this.Payload;
            return (ushort)payload.Count;
        }
    }
    public ByteSegment<byte> Payload
    {
        get
        {
            return this.payload;
        }
    }
    public bool Equals(EncryptedRecord other)
    {
        ByteSegment<byte> payload = this.Payload;
        return payload.Equals(other.Payload);
    }
    public override bool Equals(object obj)
    {
        // A null or non-EncryptedRecord argument yields false, and a boxed EncryptedRecord is
        // unboxed and compared by payload.
        if (System.Object.ReferenceEquals(null, obj))
            return false;
        return (obj is EncryptedRecord) && Equals((EncryptedRecord)obj);
    }
    public override int GetHashCode()
    {
        ByteSegment<byte> payload = this.Payload;
        return payload.GetHashCode();
    }
}
internal struct KeyMaterial : System.IEquatable<KeyMaterial>
{
    [ReadOnlyField]
    private ByteSegment<byte> first;
    [ReadOnlyField]
    private ContentType2 kind;
    [ReadOnlyField]
    private ByteSegment<byte> second;
    /// <summary>
    /// No argument is checked here, so default or empty segments are accepted as they are.
    /// </summary>
    public KeyMaterial(ByteSegment<byte> first, ContentType2 kind, ByteSegment<byte> second)
    {
        this.first = first;
        this.kind = kind;
        this.second = second;
    }
    public ByteSegment<byte> First
    {
        get
        {
            return this.first;
        }
    }
    public ContentType2 Kind
    {
        get
        {
            return this.kind;
        }
    }
    public ByteSegment<byte> Second
    {
        get
        {
            return this.second;
        }
    }
    public bool Equals(KeyMaterial other)
    {
        ByteSegment<byte> first = this.First;
        // The first segment and the kind are checked before the second segment, so a mismatch
        // there ends the comparison early.
        if (!first.Equals(other.First) || this.Kind != other.Kind)
            return false;
        ByteSegment<byte> second = this.Second;
        return second.Equals(other.Second);
    }
    public override bool Equals(object obj)
    {
        if (System.Object.ReferenceEquals(null, obj))
            return false;
        return (obj is KeyMaterial) && Equals((KeyMaterial)obj);
    }
    public override int GetHashCode()
    {
        ByteSegment<byte> first = this.First;
        // Each step multiplies the running hash by 397 and XORs in the next field; for example, a
        // first hash of 1 and kind 23 gives 1*397 ^ 23 = 410.
        int hash = first.GetHashCode();
            hash = hash * 397 ^ (byte)this.Kind;
        int shifted = hash * 397;
                ByteSegment<byte> second = this.Second;
                hash = shifted ^ second.GetHashCode();
        return hash;
    }
}

internal struct ProtocolFragment : System.IEquatable<ProtocolFragment>
{
    [ReadOnlyField]
    private ContentType2 kind;
    [ReadOnlyField]
    private ProtocolVersion version;
    [ReadOnlyField]
    private ByteSegment<byte> body;
    public ProtocolFragment(ContentType2 kind, ByteSegment<byte> fragment, ProtocolVersion version)
        : this()
    {
        // An empty body is rejected before the content type is validated, so a fragment always has
        // at least one byte.
        if (fragment.IsEmpty)
            throw new System.ArgumentNullException("fragment");
        TlsValueHelper.ValidateContentType(kind);
        this.kind = kind;
        this.body = fragment;
        this.version = version;
    }
    public ContentType2 Kind
    {
        get
        {
            return this.kind;
        }
    }
    public ProtocolVersion Version
    {
        get
        {
            return this.version;
        }
    }
    public ushort Length
    {
        get
        {
            // Like the encrypted record's Length, this truncates Count to 16 bits.
            ByteSegment<byte> body = this.Body;
            return (ushort)body.Count;
        }
    }
    public ByteSegment<byte> Body
    {
        get
        {
            return this.body;
        }
    }
    public bool Equals(ProtocolFragment other)
    {
        ContentType2 kind = this.Kind;
        ContentType2 otherKind = other.Kind;
        // Kind and version are compared before the body, so the segment comparison runs only when
        // both header values match.
        if (kind != otherKind || this.Version != other.Version)
            return false;
        ByteSegment<byte> body = this.Body;
        return body.Equals(other.Body);
    }
    public override bool Equals(object obj)
    {
        if (System.Object.ReferenceEquals(null, obj))
            return false;
        return (obj is ProtocolFragment) && Equals((ProtocolFragment)obj);
    }
    public override int GetHashCode()
    {
        ContentType2 kind = this.Kind;
        // The hash starts from the kind's byte value, mixes in the version's 16-bit value, then
        // the body hash, each step multiplying by 397.
        int hash = (byte)kind;
            hash = hash * 397 ^ (ushort)this.Version;
        int shifted = hash * 397;
                ByteSegment<byte> body = this.Body;
                hash = shifted ^ body.GetHashCode();
        return hash;
    }
}
