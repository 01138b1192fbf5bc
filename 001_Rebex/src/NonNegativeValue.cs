/*
 * Wraps an int that must be zero or more. HasValue tells a constructed value apart from the
 * default struct, whose HasValue is false and whose Value is 0.
 */
using System;

internal struct NonNegativeValue : IEquatable<NonNegativeValue> {
    private bool hasValue;
    private int storedValue;

    public NonNegativeValue(int value) {
        this = default(NonNegativeValue);
        // Zero passes and only negatives throw, so new NonNegativeValue(0) has HasValue true.
        if (value < 0) {
            throw new ArgumentException("value");
        }
        Value = value;
        HasValue = true;
    }

    public bool HasValue {
        get {
            return hasValue;
        }
        private set {
            hasValue = value;
        }
    }

    public int Value {
        get {
            return storedValue;
        }
        private set {
            storedValue = value;
        }
    }

    /// <summary>
    /// Converts without checking HasValue, so a default instance yields 0; call EnsureHasValue
    /// first where that matters.
    /// </summary>
    public static implicit operator int(NonNegativeValue @this) {
        return @this.Value;
    }

    /// <summary>
    /// Compares Value alone and ignores HasValue, matching GetHashCode, which returns Value itself.
    /// </summary>
    public bool Equals(NonNegativeValue other) {
        return Value == other.Value;
    }

    public override bool Equals(object obj) {
        if (object.ReferenceEquals(null, obj)) {
            return false;
        }
        if (obj is NonNegativeValue) {
            return Equals((NonNegativeValue)obj);
        }
        return false;
    }

    public override int GetHashCode() {
        return Value;
    }

    /// <summary>
    /// Throws through TlsThrowHelper for a default instance.
    /// </summary>
    public void EnsureHasValue() {
        if (!HasValue) {
            TlsThrowHelper.ThrowInvalidState<NonNegativeValue>();
        }
    }

    public static bool operator ==(NonNegativeValue left, NonNegativeValue right) {
        return left.Equals(right);
    }

    public static bool operator !=(NonNegativeValue left, NonNegativeValue right) {
        return !left.Equals(right);
    }

    public override string ToString() {
        return string.Format("Value: {0}", Value);
    }
}
