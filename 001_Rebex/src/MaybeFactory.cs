/// <summary>Creates <see cref="Maybe{T}"/> values.</summary>
internal static class MaybeFactory
{
	/// <summary>
	/// Some(null) gives a Maybe that holds null, not None.
	/// </summary>
	public static Maybe<T> Some<T>(T value)
	{
		return new Maybe<T>(value);
	}

	public static Maybe<T> None<T>()
	{
		return Maybe<T>.None;
	}
}
