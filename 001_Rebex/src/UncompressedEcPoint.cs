using System;

/// <summary>
/// Represents an uncompressed elliptic curve point.
/// </summary>
internal struct UncompressedEcPoint : IEquatable<UncompressedEcPoint>
{
	/// <summary>
	/// Gets a value indicating whether
	/// this instance was initialized.
	/// </summary>
	public bool IsInitialized { get; private set; }

	/// <summary>
	/// Gets a raw value of the first coordinate in X,Y form.
	/// </summary>
	public ByteSegment<byte> X { get; private set; }

	/// <summary>
	/// Gets a raw value of the second coordinate in X,Y form.
	/// </summary>
	public ByteSegment<byte> Y { get; private set; }

	/// <summary>
	/// Creates a new <see cref="UncompressedEcPoint"/> instance.
	/// </summary>
	/// <param name="x">x</param>
	/// <param name="y">y</param>
	/// <exception cref="ArgumentNullException"><paramref name="x"/> is <see langword="null"/> (<c>Nothing</c> in Visual Basic).</exception>
	/// <exception cref="ArgumentNullException"><paramref name="y"/> is <see langword="null"/> (<c>Nothing</c> in Visual Basic).</exception>
	public UncompressedEcPoint(ByteSegment<byte> x, ByteSegment<byte> y)
		: this()
	{
		if (x.IsNull)
			throw new ArgumentNullException(nameof(x));

		if (y.IsNull)
			throw new ArgumentNullException(nameof(y));

		this.X = x;
		this.Y = y;

		this.IsInitialized = true;
	}

	/// <summary>
	/// Gets the format, defining whether point pair is X,Y.
	/// </summary>
	public byte Format => 4;

	/// <summary>
	/// Checks equality of an object with the current instance.
	/// </summary>
	/// <param name="obj">An object to compare with the current instance.</param>
	/// <returns>
	/// <see langword="true"/> if <paramref name="obj"/> and this instance are
	/// the same type and are equal; <see langword="false"/> otherwise.
	/// </returns>
	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;

		return obj is UncompressedEcPoint && Equals((UncompressedEcPoint)obj);
	}

	/// <summary>
	/// Checks equality of another instance of
	/// <see cref="UncompressedEcPoint"/> with this instance.
	/// </summary>
	/// <param name="other">Uncompressed elliptic curve point.</param>
	/// <returns>
	/// <see langword="true"/> if this and <paramref name="other"/> are the same type
	/// and are equal; otherwise, <see langword="false"/>.
	/// </returns>
	public bool Equals(UncompressedEcPoint other)
	{
		return other.IsInitialized == this.IsInitialized && this.X.Equals(other.X) && this.Y.Equals(other.Y);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			var hashCode = this.IsInitialized.GetHashCode();
			hashCode = (hashCode * 397) ^ this.X.GetHashCode();
			hashCode = (hashCode * 397) ^ this.Y.GetHashCode();
			return hashCode;
		}
	}
}
