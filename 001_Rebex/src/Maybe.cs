/*
 * An optional value held as a value plus a hasValue flag; only the flag decides emptiness, so a
 * Maybe built by the constructor can hold null and still have a value. Value throws on an empty
 * instance, while Match, Switch, ValueOr and Or branch on the flag. Equality and hashing treat all
 * empty instances as one.
 */
using System;
using System.Collections.Generic;

/// <summary>An optional value: either one value of <typeparamref name="T"/> or none.</summary>
internal sealed class Maybe<T> : IEquatable<Maybe<T>>
{
	/// <summary>
	/// Shared empty instance; the implicit conversion from null returns it.
	/// </summary>
	public static readonly Maybe<T> None = new Maybe<T>();

	private readonly T value;

	private readonly bool hasValue;

	/// <summary>
	/// Makes a separate empty instance; Equals still treats it as equal to None, although it is not
	/// the same reference.
	/// </summary>
	public Maybe()
	{
	}

	/// <summary>
	/// hasValue is set even when value is null: new Maybe&lt;string&gt;(null) has a value, but
	/// converting null implicitly gives None.
	/// </summary>
	public Maybe(T value)
	{
		this.value = value;
		hasValue = true;
	}

	public bool HasValue => hasValue;

	public T Value
	{
		get
		{
			if (!hasValue)
			{
				throw new InvalidOperationException("Maybe does not have value.");
			}
			return value;
		}
	}

	public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none)
	{
		if (some == null)
		{
			throw new ArgumentNullException("some");
		}
		if (none == null)
		{
			throw new ArgumentNullException("none");
		}
		return hasValue ? some(value) : none();
	}

	public void Switch(Action<T> some, Action none)
	{
		if (some == null)
		{
			throw new ArgumentNullException("some");
		}
		if (none == null)
		{
			throw new ArgumentNullException("none");
		}
		if (hasValue)
		{
			some(value);
		}
		else
		{
			none();
		}
	}

	public T ValueOr(T defaultValue)
	{
		return hasValue ? value : defaultValue;
	}

	public T GetValueOrDefault()
	{
		return hasValue ? value : default(T);
	}

	public T ValueOr(Func<T> defaultFactory)
	{
		if (defaultFactory == null)
		{
			throw new ArgumentNullException("defaultFactory");
		}
		return hasValue ? value : defaultFactory();
	}

	public Maybe<T> Or(Maybe<T> alternative)
	{
		return hasValue ? this : alternative;
	}

	public Maybe<T> OrElse(Func<Maybe<T>> alternative)
	{
		if (alternative == null)
		{
			throw new ArgumentNullException("alternative");
		}
		return hasValue ? this : alternative();
	}

	public bool Equals(Maybe<T> other)
	{
		if (other is null)
		{
			return false;
		}
		// If either side is empty, the two are equal only when both are empty; only two filled
		// instances compare their values.
		if (!hasValue || !other.hasValue)
		{
			return hasValue == other.hasValue;
		}
		return EqualityComparer<T>.Default.Equals(value, other.value);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as Maybe<T>);
	}

	public override int GetHashCode()
	{
		// Empty instances hash to 0, matching the rule in Equals that all empty instances are
		// equal.
		return hasValue ? EqualityComparer<T>.Default.GetHashCode(value) : 0;
	}

	public override string ToString()
	{
		return hasValue ? string.Format("Some({0})", value) : "None";
	}

	public static implicit operator Maybe<T>(T value)
	{
		// A null reference becomes None here rather than a Maybe that holds null.
		return value == null ? None : new Maybe<T>(value);
	}
}
