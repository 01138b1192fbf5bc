/*
 * Result type that holds either a value of T or a Tls13Error, with hasError choosing which. Match
 * and Switch dispatch on that flag. Implicit conversions move between a result, a bare error, a
 * bare value and Either<Tls13Error, T>. A default instance has hasError false, so it reads as a
 * success carrying default(T).
 */
using Rebex.Utils;

internal struct Tls13Result<T> : System.IEquatable<Tls13Result<T>>
{
    private const string ErrorFormat = "Error - {0}";

    private const string ValueFormat = "Value - {0}";

    private const string UninitializedMessage = "Detected use of the uninitialized instance of the Tls13result.";

    private const string NoValueMessage = "Tls13Result does not have value.";

    private const string NoErrorMessage = "Tls13Result does not have error.";

    [ReadOnlyField]
    private T value;

    [ReadOnlyField]
    private Tls13Error error;

    [ReadOnlyField]
    private bool hasError;

    /// <summary>
    /// Refusing null means any result built from an error always has a non-null Error.
    /// </summary>
    public Tls13Result(Tls13Error error)
        : this()
    {
        if (error is null)
        {
            throw new System.ArgumentNullException(nameof(error));
        }

        this.error = error;
        this.hasError = true;
    }

    /// <summary>
    /// A null value for a reference type T still counts as success.
    /// </summary>
    public Tls13Result(T value)
        : this()
    {
        this.value = value;
        this.hasError = false;
    }

    /// <summary>
    /// Throws InvalidOperationException when the result holds an error instead of a value.
    /// </summary>
    public T Value
    {
        get
        {
            if (!HasValue)
            {
                throw new System.InvalidOperationException(NoValueMessage);
            }

            return value;
        }
    }

    public Tls13Error Error
    {
        get
        {
            if (!HasError)
            {
                throw new System.InvalidOperationException(NoErrorMessage);
            }

            return error;
        }
    }

    public bool HasError => hasError;

    public bool HasValue => !hasError;

    public TResult Match<TResult>(System.Func<Tls13Error, TResult> errorFunc, System.Func<T, TResult> valueFunc)
    {
        if (errorFunc is null)
        {
            throw new System.ArgumentNullException(nameof(errorFunc));
        }

        if (valueFunc is null)
        {
            throw new System.ArgumentNullException(nameof(valueFunc));
        }

        // Exactly one callback runs; the branch already checked the flag, so the property read
        // cannot throw.
        return HasError ? errorFunc(Error) : valueFunc(Value);
    }

    public void Switch(System.Action<Tls13Error> errorAction, System.Action<T> valueAction)
    {
        if (errorAction is null)
        {
            throw new System.ArgumentNullException(nameof(errorAction));
        }

        if (valueAction is null)
        {
            throw new System.ArgumentNullException(nameof(valueAction));
        }

        // Adapts the actions so the dispatch runs through Match.
        Match(AsyncHelper.ToFunc(errorAction), AsyncHelper.ToFunc(valueAction));
    }

    public static implicit operator Tls13Result<T>(Tls13Error error) => new Tls13Result<T>(error);

    public static implicit operator Tls13Result<T>(T result) => new Tls13Result<T>(result);

    /// <summary>
    /// A null Either is rejected; otherwise its error side maps to an error result and its value
    /// side to a value result.
    /// </summary>
    public static implicit operator Tls13Result<T>(Either<Tls13Error, T> either)
    {
        if (either == null)
        {
            throw new System.ArgumentNullException(nameof(either));
        }

        return either.Match(FromError, FromValue);
    }

    public static implicit operator Either<Tls13Error, T>(Tls13Result<T> tls13Result) => tls13Result.Match(ErrorToEither, ValueToEither);

    /// <summary>
    /// Null, or any boxed object of another type, compares unequal before the unboxing cast.
    /// </summary>
    public override bool Equals(object obj) => !(obj is null) && (!(obj.GetType() != this.GetType()) && Equals((Tls13Result<T>)obj));

    /// <summary>
    /// The flags must match first; then only the active side is compared. An error result ignores
    /// value, and a value result ignores error.
    /// </summary>
    public bool Equals(Tls13Result<T> other) => this.hasError == other.hasError && (other.HasValue ? System.Collections.Generic.EqualityComparer<T>.Default.Equals(this.value, other.value) : System.Collections.Generic.EqualityComparer<Tls13Error>.Default.Equals(this.error, other.error));

    public override int GetHashCode()
    {
        unchecked
        {
            // Mixes both fields whatever the active side. For a reference T, an error result
            // hashes as 0 * 397 ^ error.GetHashCode(), and a value result hashes as value's hash *
            // 397, since error is null.
            var hash = System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(this.value) * 397;

            hash = hash ^ (this.error is null ? 0 : this.error.GetHashCode());
            return hash;
        }
    }

    /// <summary>
    /// object.Equals boxes both operands and lands in the Equals(object) override.
    /// </summary>
    public static bool operator ==(Tls13Result<T> left, Tls13Result<T> right) => object.Equals(left, right);

    public static bool operator !=(Tls13Result<T> left, Tls13Result<T> right) => !object.Equals(left, right);

    /// <summary>
    /// Produces "Error - ..." or "Value - ..." through the format constants.
    /// </summary>
    public override string ToString() => this.Match(FormatError, FormatValue);

    private static Tls13Result<T> FromError(Tls13Error error) => new Tls13Result<T>(error);

    /// <summary>
    /// Goes through the implicit conversion from T, which calls the value constructor.
    /// </summary>
    private static Tls13Result<T> FromValue(T value) => (Tls13Result<T>)value;

    private static Either<Tls13Error, T> ErrorToEither(Tls13Error error) => new Either<Tls13Error, T>(error);

    private static Either<Tls13Error, T> ValueToEither(T value) => (Either<Tls13Error, T>)value;

    private static string FormatError(Tls13Error error) => string.Format(format: ErrorFormat, arg0: error);

    private static string FormatValue(T value) => string.Format(format: ValueFormat, arg0: value);
}
