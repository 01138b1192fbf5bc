/*
 * Compares by object identity; RuntimeHelpers.GetHashCode ignores any overridden GetHashCode, so
 * equal-valued but distinct objects stay separate keys.
 */
using System.Collections.Generic;

internal class ReferenceComparer<T> : IEqualityComparer<T> where T : class
{
	public static ReferenceComparer<T> Instance = new ReferenceComparer<T>();

	public bool Equals(T x, T y)
	{
		return object.ReferenceEquals(x, y);
	}

	public int GetHashCode(T obj)
	{
		return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
	}
}
