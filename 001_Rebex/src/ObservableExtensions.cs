/*
 * Composes Tls13Result values, each holding either a value or a Tls13Error, in the style of LINQ
 * query operators. An error passes through unchanged, while a value is mapped or chained into a
 * further result. Wrapping relies on the implicit conversions from Tls13Error and from the value
 * type that the returns below use.
 */
using System;


internal static class ObservableExtensions {

	public static Tls13Result<T> CastToDeferred<T>(this Tls13Error error) {
		if (error == null) throw new ArgumentNullException("error");
		// The implicit conversion turns the error into the failed side of a result for any T.
		return error;
	}


	public static Tls13Result<T> ToDeferred<T>(this T value) {
		return value;
	}


	public static Tls13Result<TResult> Select<TSource, TResult>(this Tls13Result<TSource> source, Func<TSource, TResult> selectResultFunc) {
		if (selectResultFunc == null) throw new ArgumentNullException("selectResultFunc");
		return source.Match<Tls13Result<TResult>>(
			error => error,
			value => selectResultFunc(value));
	}


	/// <summary>
	/// Unlike Select, the error can be rewritten too; exactly one of the two functions runs.
	/// </summary>
	public static Tls13Result<TResult> SelectWithErrors<TSource, TResult>(this Tls13Result<TSource> source, Func<Tls13Error, Tls13Error> selectErrorFunc, Func<TSource, TResult> selectResultFunc) {
		if (selectErrorFunc == null) throw new ArgumentNullException("selectErrorFunc");
		if (selectResultFunc == null) throw new ArgumentNullException("selectResultFunc");
		return source.Match<Tls13Result<TResult>>(
			error => selectErrorFunc(error),
			value => selectResultFunc(value));
	}


	public static Tls13Result<TResult> SelectMany<TSource, TResult>(this Tls13Result<TSource> source, Func<TSource, Tls13Result<TResult>> selector) {
		if (selector == null) throw new ArgumentNullException("selector");
		return source.Match<Tls13Result<TResult>>(
			error => error,
			selector);
	}


	public static Tls13Result<TResult> Bind<TSource, TResult>(this Tls13Result<TSource> source, Func<TSource, Tls13Result<TResult>> selector) {
		return SelectMany<TSource, TResult>(source, selector);
	}


	public static Tls13Result<TResult> SelectManyWithResult<TSource, TIntermediate, TResult>(this Tls13Result<TSource> source, Func<TSource, Tls13Result<TIntermediate>> selector, Func<TSource, TIntermediate, TResult> resultSelector) {
		if (selector == null) throw new ArgumentNullException("selector");
		if (resultSelector == null) throw new ArgumentNullException("resultSelector");
		// The inner chain stops at its first error; on success, resultSelector pairs the original
		// value with the intermediate one. source.Value is read only after source has proved to
		// hold a value.
		return SelectMany<TIntermediate, TResult>(
			SelectMany<TSource, TIntermediate>(source, selector),
			intermediate => new Tls13Result<TResult>(resultSelector(source.Value, intermediate)));
	}

}
