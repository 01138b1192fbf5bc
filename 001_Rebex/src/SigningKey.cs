/*
 * Value type that pairs key bytes with a DhKeySize whose KeySizeInBytes they must match; a default
 * instance has HasKey false. The implicit conversion to a byte segment calls EnsureValid first, so
 * it throws for a default instance. KeyData, by contrast, returns the bytes unchecked.
 */
using Rebex.Utils;
using System;

internal struct SigningKey : IEquatable<SigningKey>
{
    [ReadOnlyField]
    private ByteSegment<byte> keyData;
    [ReadOnlyField]
    private readonly DhKeySize keyParams;
    [ReadOnlyField]
    private bool hasKey;
    public SigningKey(ByteSegment<byte> key, DhKeySize size)
    {
        // Example: a size reporting 32 bytes accepts only a 32-byte segment; any other count
        // throws.
        if (key.Count != size.KeySizeInBytes)
        {

            throw new ArgumentException("key");
        }
        this.keyData = key;
        this.keyParams = size;
        this.hasKey = true;
    }

    public bool HasKey
    {
        get
        {
            return this.hasKey;
        }
    }

    public ByteSegment<byte> KeyData
    {
        get
        {
            return this.keyData;
        }
    }

    public DhKeySize KeyParams
    {
        get
        {
            return this.keyParams;
        }
    }

    public void EnsureValid()
    {
        if (!this.HasKey)
        {

            TlsThrowHelper.ThrowInvalidState<SigningKey>();
        }
    }

    public static implicit operator ByteSegment<byte>(SigningKey key)
    {
        key.EnsureValid();
        return key.KeyData;
    }

    public bool Equals(SigningKey other)
    {
        // Breaks out to return false at the first field that differs.
        do
        {
            if (!this.keyData.Equals(other.keyData))
            {
                break;
            }
            if (!this.keyParams.Equals(other.keyParams))
            {
                break;
            }
            return true;
        }
        while (false);
        return false;
    }

    public override bool Equals(object obj)
    {
        if (object.ReferenceEquals(null, obj))
        {
            return false;
        }
        // Null and boxed values of other types compare unequal.
        return ((obj is SigningKey) && this.Equals((SigningKey) obj));
    }

    public override int GetHashCode()
    {
        // hasKey is not mixed in, which keeps the hash consistent with Equals, since Equals also
        // ignores it.
        return ((this.keyData.GetHashCode() * 0x18d) ^ this.keyParams.GetHashCode());
    }
}
