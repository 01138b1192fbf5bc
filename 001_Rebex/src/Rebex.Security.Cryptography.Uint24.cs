/*
 * Holds a 24-bit unsigned integer as three separate bytes, least significant first, packed so an
 * instance occupies exactly three bytes. Values come in from an int by truncation or from a ushort
 * without loss, and go out as a non-negative int. Equality and hashing work on the three bytes,
 * which map one-to-one onto the integer value.
 */
using System;
using System.Runtime.InteropServices;
using Rebex.Utils;

/// <summary>
/// Represents a 24-bit unsigned integer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct UInt24 : IEquatable<UInt24>
{
	/// <summary>
	/// The number of bytes required to represent this integer.
	/// </summary>
	public const int ByteCount = 3;

	/// <summary>
	/// Gets the lowest byte of this integer.
	/// </summary>
	[ReadOnlyField]
	private readonly byte b1;
	/// <summary>
	/// Gets the second byte of this integer.
	/// </summary>
	[ReadOnlyField]
	private readonly byte b2;
	/// <summary>
	/// Gets the highest byte of this integer.
	/// </summary>
	[ReadOnlyField]
	private readonly byte b3;

	/// <summary>
	/// Initializes a new instance of <see cref="UInt24"/>.
	/// </summary>
	/// <param name="lowByte">The low byte.</param>
	/// <param name="secondByte">The second byte.</param>
	/// <param name="highByte">The high byte.</param>
	public UInt24(byte lowByte, byte secondByte, byte highByte)
	{
		// No range check is needed because each argument is already a byte.
		b1 = lowByte;
		b2 = secondByte;
		b3 = highByte;
	}

	#region Operators

	/// <summary>
	/// Returns integer value of <paramref name="uint24Value"/>.
	/// </summary>
	/// <param name="uint24Value">The uint24 value.</param>
	/// <returns></returns>
	public static implicit operator int(UInt24 uint24Value)
	{
		// Rebuilds the value as b1 + b2·256 + b3·65536, so the result always lies in 0..16777215
		// and is never negative; for example, bytes 0x01, 0x02, 0x03 give 0x030201 = 197121.
		return uint24Value.b1 | (uint24Value.b2 << 8) | (uint24Value.b3 << 16);
	}

	/// <summary>
	/// Converts from <see cref="Int32"/> to <see cref="UInt24"/>.  Low order 24-bits are used to create the <see cref="UInt24"/>.
	/// </summary>
	/// <param name="val">The value.</param>
	/// <returns></returns>
	public static explicit operator UInt24(int val)
	{
		// Keeps only the low 24 bits; the byte casts drop everything above them. For example,
		// 16777217 (0x1000001) becomes 1, and -1 becomes 0xFFFFFF = 16777215. This loses data, so
		// the conversion is explicit.
		return new UInt24((byte)val, (byte)(val >> 8), (byte)(val >> 16));
	}

	/// <summary>
	/// Converts from <see cref="UInt16"/> to <see cref="UInt24"/>.
	/// </summary>
	/// <param name="val">The value.</param>
	/// <returns></returns>
	public static implicit operator UInt24(ushort val)
	{
		// Every ushort fits, so this is implicit and the high byte is zero; for example, 0xABCD
		// becomes bytes 0xCD, 0xAB, 0x00.
		return new UInt24((byte)val, (byte)(val >> 8), 0);
	}

	#endregion

	public byte HighByte
	{
		// Bits 16 to 23 of the value.
		get { return b3; }
	}

	public byte MidByte
	{
		get { return b2; }
	}

	public byte LowByte
	{
		get { return b1; }
	}

	#region IEquatable implementation

	/// <summary>
	/// <para>Indicates whether the current <see cref="UInt24"/> object is 
	/// equal to another <see cref="UInt24"/> object.</para>
	/// </summary>
	/// <param name="other">An <see cref="UInt24"/> object to compare with 
	/// this instance.</param>
	/// <returns>
	/// <para><b>true</b> if the current object is equal to the <b>other</b> 
	/// parameter; otherwise, <b>false</b>.</para>
	/// </returns>
	public bool Equals(UInt24 other)
	{
		// Comparing the three bytes is the same as comparing the int values, since each value has
		// exactly one byte form.
		return b1 == other.b1 && b2 == other.b2 && b3 == other.b3;
	}

	/// <summary>
	/// <para>Determines whether the specified <see cref="object"/> is equal to 
	/// the current <see cref="UInt24"/> object.</para>
	/// </summary>
	/// <param name="obj"> The <see cref="object"/> to compare with the current 
	/// <see cref="UInt24"/> object.</param>
	/// <returns>
	/// <para><b>true</b> if the specified <b>object</b> is equal to the 
	/// <see cref="UInt24"/> object; otherwise, <b>false</b>.</para>
	/// </returns>
	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj))
			return false;
		// Only a boxed UInt24 can match; any other type gives false.
		return obj is UInt24 && Equals((UInt24)obj);
	}

	/// <summary>
	/// Serves as a hash function for a particular type. 
	/// <see cref="GetHashCode"/> is suitable for use in hashing algorithms 
	/// and data structures like a hash table.
	/// </summary>
	/// <returns>
	/// <para>A hash code for the current <see cref="UInt24"/> instance.
	/// </para>
	/// </returns>
	public override int GetHashCode()
	{
		// Unchecked so the multiplication by 397 wraps instead of throwing in a checked build; the
		// result is ((h(b1)·397) ^ h(b2))·397 ^ h(b3).
		unchecked
		{
			int result = b1.GetHashCode();
			result = (result * 397) ^ b2.GetHashCode();
			result = (result * 397) ^ b3.GetHashCode();
			return result;
		}
	}

	/// <summary>
	/// <para>Returns a string that represents the current 
	/// <see cref="UInt24"/> object.</para>
	/// </summary>
	/// <returns>
	/// <para>A string that represents the current <see cref="UInt24"/> 
	/// object.</para>
	/// </returns>
	public override string ToString()
	{
		// Shows the integer value; for example, bytes 0x01, 0x02, 0x03 print as "Uint24: 197121".
		return string.Format(@"Uint24: {0}", (Int32)this);
	}
	#endregion
}
