/*
 * Holds a byte size greater than zero, checked at construction, and compares and converts to int
 * by that size.
 */
using System;

internal struct PositiveSize : IEquatable<PositiveSize> {
    private int size;

    public PositiveSize(int sizeInBytes) {
        this = default(PositiveSize);
        // Zero is refused as well as negatives, so 1 is the smallest accepted sizeInBytes.
        if (sizeInBytes <= 0) {
            throw new ArgumentOutOfRangeException("sizeInBytes");
        }
        SizeInBytes = sizeInBytes;
    }

    public int SizeInBytes {
        get {
            return size;
        }
        private set {
            size = value;
        }
    }

    /// <summary>
    /// A default(PositiveSize) skips the constructor check and converts to 0.
    /// </summary>
    public static implicit operator int(PositiveSize @this) {
        return @this.SizeInBytes;
    }

    public bool Equals(PositiveSize other) {
        return SizeInBytes == other.SizeInBytes;
    }

    public override bool Equals(object obj) {
        if (object.ReferenceEquals(null, obj)) {
            return false;
        }
        if (obj is PositiveSize) {
            return Equals((PositiveSize)obj);
        }
        return false;
    }

    /// <summary>
    /// The size itself serves as the hash code, consistent with Equals.
    /// </summary>
    public override int GetHashCode() {
        return SizeInBytes;
    }

    public static bool operator ==(PositiveSize left, PositiveSize right) {
        return left.Equals(right);
    }

    public static bool operator !=(PositiveSize left, PositiveSize right) {
        return !left.Equals(right);
    }
}
