using System;

/// <summary>
/// Wraps a rented array as a segment that goes back to its pool when disposed.
/// </summary>
internal static class PooledSegments
{
	public static Pooled<ArraySegment<T>> Create<T>(T[] array, int offset, int count, BufferPool<T> pool)
	{
		return new Pooled<ArraySegment<T>>(new ArraySegment<T>(array, offset, count), segment => pool.Return(segment.Array));
	}
}
