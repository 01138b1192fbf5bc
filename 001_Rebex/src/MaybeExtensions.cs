/*
 * Lets Maybe take part in LINQ query syntax and chaining. Select and the two SelectMany overloads
 * run their selectors only when the source has a value. Any empty stage gives None for the whole
 * chain. Flatten and ToEnumerable unwrap or expose the value.
 */
using System;
using System.Collections.Generic;

/// <summary>Query operators over <see cref="Maybe{T}"/>.</summary>
internal static class MaybeExtensions
{
	public static Maybe<TResult> Map<T, TResult>(this Maybe<T> source, Func<T, TResult> selector)
	{
		if (selector == null)
		{
			throw new ArgumentNullException("selector");
		}
		// A selector that returns null gives a Maybe holding null, not None, because the
		// constructor is used and not the implicit conversion.
		return source.HasValue ? new Maybe<TResult>(selector(source.Value)) : Maybe<TResult>.None;
	}

	public static Maybe<TResult> Select<T, TResult>(this Maybe<T> source, Func<T, TResult> selector)
	{
		return Map(source, selector);
	}

	public static Maybe<TResult> SelectMany<T, TResult>(this Maybe<T> source, Func<T, Maybe<TResult>> selector)
	{
		if (selector == null)
		{
			throw new ArgumentNullException("selector");
		}
		return source.HasValue ? selector(source.Value) : Maybe<TResult>.None;
	}

	/// <summary>
	/// Used by queries with two from clauses: collectionSelector runs only if source has a value,
	/// and resultSelector runs only if both have one. For example, Some(2) and x =&gt; Some(x + 1)
	/// with (a, b) =&gt; a * b gives Some(6).
	/// </summary>
	public static Maybe<TResult> SelectMany<T, TCollection, TResult>(this Maybe<T> source, Func<T, Maybe<TCollection>> collectionSelector, Func<T, TCollection, TResult> resultSelector)
	{
		if (collectionSelector == null)
		{
			throw new ArgumentNullException("collectionSelector");
		}
		if (resultSelector == null)
		{
			throw new ArgumentNullException("resultSelector");
		}
		if (!source.HasValue)
		{
			return Maybe<TResult>.None;
		}
		T value = source.Value;
		Maybe<TCollection> collection = collectionSelector(value);
		return collection.HasValue ? new Maybe<TResult>(resultSelector(value, collection.Value)) : Maybe<TResult>.None;
	}

	/// <summary>
	/// An outer Maybe that holds an empty inner Maybe returns that inner instance itself.
	/// </summary>
	public static Maybe<T> Flatten<T>(this Maybe<Maybe<T>> source)
	{
		return source.HasValue ? source.Value : Maybe<T>.None;
	}

	/// <summary>
	/// This is an iterator, so HasValue is checked when the sequence is enumerated, not when
	/// ToEnumerable is called; it yields zero items or one.
	/// </summary>
	public static IEnumerable<T> ToEnumerable<T>(this Maybe<T> source)
	{
		if (source.HasValue)
		{
			yield return source.Value;
		}
	}
}
