using System;
using System.Collections.Generic;

/// <summary>
/// Dictionary look-ups that answer with a <see cref="Maybe{T}"/>.
/// </summary>
internal static class DictionaryHelper
{
	/// <summary>
	/// Gets the value stored under the key, or none when the key is not there.
	/// </summary>
	public static Maybe<TValue> GetValueOrNone<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key)
	{
		if (dictionary == null)
			throw new ArgumentNullException("dictionary");

		TValue value;
		return dictionary.TryGetValue(key, out value) ? MaybeFactory.Some(value) : MaybeFactory.None<TValue>();
	}
}
