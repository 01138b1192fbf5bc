/*
 * Value type that holds key bytes together with the size they must have. The constructor rejects
 * bytes whose count differs from that size, and a default instance reports IsValid as false. The
 * implicit conversion to a byte segment throws on an invalid instance. Equality compares the byte
 * segment and the size, each with its own Equals.
 */
using Rebex.Utils;
using System;

internal struct CipherKey : IEquatable<CipherKey>
{
    [ReadOnlyField]
    private ByteSegment<byte> keyBytes;
    [ReadOnlyField]
    private readonly PositiveSize keyInfo;
    [ReadOnlyField]
    private bool isValid;
    public CipherKey(ByteSegment<byte> key, PositiveSize size)
    {
        // Example: a size of 16 bytes accepts only a 16-byte segment; a 32-byte segment throws.
        if (key.Count != size.SizeInBytes)
        {

            throw new ArgumentException("key");
        }
        this.keyBytes = key;
        this.keyInfo = size;
        this.isValid = true;
    }

    public bool IsValid
    {
        get
        {
            return this.isValid;
        }
    }

    public ByteSegment<byte> KeyBytes
    {
        get
        {
            return this.keyBytes;
        }
    }

    public PositiveSize KeyInfo
    {
        get
        {
            return this.keyInfo;
        }
    }

    public void ThrowIfInvalid()
    {
        if (!this.IsValid)
        {

            TlsThrowHelper.ThrowInvalidState<CipherKey>();
        }
    }

    /// <summary>
    /// This is the checked way to get the raw bytes; the KeyBytes property performs no validity
    /// check.
    /// </summary>
    public static implicit operator ByteSegment<byte>(CipherKey iv)
    {
        iv.ThrowIfInvalid();
        return iv.KeyBytes;
    }

    public bool Equals(CipherKey other)
    {
        // The do/while(false) serves as a block that any failed comparison breaks out of to reach
        // return false.
        do
        {
            if (!this.keyBytes.Equals(other.keyBytes))
            {
                break;
            }
            if (!this.keyInfo.Equals(other.keyInfo))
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
        return ((obj is CipherKey) && this.Equals((CipherKey) obj));
    }

    public override int GetHashCode()
    {
        // Mixes the hashes of both compared fields. isValid is left out, as it is in Equals.
        return ((this.keyBytes.GetHashCode() * 0x18d) ^ this.keyInfo.GetHashCode());
    }
}
