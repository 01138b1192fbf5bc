/*
 * Wraps a positive Diffie-Hellman key size in bits. A default (uninitialized) value reports -1 for
 * both its bit and byte sizes, and values compare by the size they report.
 */
using System;

internal struct DhKeySize : System.IEquatable<DhKeySize>
{
	public const int NoKeySize = -1;
	[Rebex.Utils.ReadOnlyField] int sizeInBits;
	bool initialized;
	public DhKeySize(int keySizeInBits)
	{
		this = default(DhKeySize);
		if (keySizeInBits <= 0)
			throw new System.ArgumentOutOfRangeException("keySizeInBits");
		sizeInBits = keySizeInBits;
		IsInitialized = true;
	}
	public bool IsInitialized { get { return initialized; } private set { initialized = value; } }
	public int KeySizeInBits
	{
		get
		{
			if (!IsInitialized)
				return -1;
			return sizeInBits;
		}
	}
	public int KeySizeInBytes
	{
		get
		{
			if (!IsInitialized)
				return -1;
			// The division truncates, so 2049 bits gives 256 bytes.
			return (sizeInBits / 8);
		}
	}
	/// <summary>
	/// Two default instances are equal because both report -1. The hash code is that same reported
	/// value.
	/// </summary>
	public bool Equals(DhKeySize other)
	{
		return (KeySizeInBits == other.KeySizeInBits);
	}
	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj))
			return false;
		if (obj is DhKeySize)
			return Equals((DhKeySize)obj);
		return false;
	}
	public override int GetHashCode()
	{
		return KeySizeInBits;
	}
	public static bool operator ==(DhKeySize left, DhKeySize right)
	{
		return left.Equals(right);
	}
	public static bool operator !=(DhKeySize left, DhKeySize right)
	{
		return !(left.Equals(right));
	}
	public static implicit operator int(DhKeySize @this)
	{
		return @this.KeySizeInBits;
	}
}
