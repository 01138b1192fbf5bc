/*
 * Extension helpers for arrays: the three slicing methods check the array for null and wrap it in
 * a ByteSegment<T> (the whole array, from an offset, or an offset plus a count). IndexOfAny
 * searches the whole array by passing its full length to IndexOfAnyInRange.
 */
using System;

internal static class ArrayExtensions
{
	public static void Resize<T>(ref T[] array, int newSize)
	{
		Array.Resize<T>(ref array, newSize);
	}

	public static ByteSegment<T> SliceFrom<T>(this T[] array, int offset)
	{
		if (array == null)
		{
			throw new ArgumentNullException("array");
		}
		return new ByteSegment<T>(array, offset);
	}

	public static ByteSegment<T> ToSlice<T>(this T[] array)
	{
		if (array == null)
		{
			throw new ArgumentNullException("array");
		}
		return new ByteSegment<T>(array);
	}

	public static ByteSegment<T> SliceRange<T>(this T[] array, int offset, int count)
	{
		if (array == null)
		{
			throw new ArgumentNullException("array");
		}
		return new ByteSegment<T>(array, offset, count);
	}

	public static int IndexOfAny<T>(this T[] array, params T[] values)
	{
		if (array == null)
		{
			throw new ArgumentNullException("array");
		}
		return array.IndexOfAnyInRange(0, array.Length, values);
	}

	public static int IndexOfAnyInRange<T>(this T[] array, int startIndex, int count, params T[] values)
	{
		if (array == null)
		{
			throw new ArgumentNullException("array");
		}
		if (values == null)
		{
			throw new ArgumentNullException("values");
		}
		if (values.Length == 0)
		{
			throw new ArgumentException("At least one argument is required.", "values");
		}
		// Each value is searched separately with Array.IndexOf over the same range, and the
		// smallest non-negative index wins. For example, array {5, 7, 9} with values (9, 7) finds
		// 2 and then 1, so it returns 1. It stays -1 when nothing matches, and bounds checks are
		// left to Array.IndexOf.
		int num2 = -1;
		for (int i = 0; i < values.Length; i++)
		{
			T value = values[i];
			int num = Array.IndexOf<T>(array, value, startIndex, count);
			if (num >= 0 && (num2 < 0 || num < num2))
			{
				num2 = num;
			}
		}
		return num2;
	}
}
