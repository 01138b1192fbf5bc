using System;

/// <summary>
/// Helpers for array segments: joining two into a new array, clearing one.
/// </summary>
internal static class ArrayHelper
{
	/// <summary>The items of <paramref name="first"/> followed by those of <paramref name="second"/>, in a new array.</summary>
	public static ByteSegment<T> Concat<T>(ByteSegment<T> first, ByteSegment<T> second)
	{
		T[] result = new T[first.Count + second.Count];
		if (first.Count > 0)
			first.CopyTo(result, 0);
		if (second.Count > 0)
			second.CopyTo(result, first.Count);
		return new ByteSegment<T>(result);
	}

	/// <summary>Sets every item of the segment to its default value (zero bytes, for example).</summary>
	public static void Clear<T>(ByteSegment<T> segment)
	{
		if (segment.Count > 0)
			Array.Clear(segment.Array, segment.Offset, segment.Count);
	}
}
