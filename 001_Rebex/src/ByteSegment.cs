/*
 * A value type over an array slice that checks its bounds once, at construction, and then indexes,
 * slices, copies and enumerates relative to Offset. Slices and conversions reuse the same array
 * without copying, so a write through one segment shows through every segment over that range. The
 * default instance has a null array; converting a null array or a default ArraySegment gives that
 * instance. Equals compares array identity, offset and count, not contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>A slice of an array: <see cref="Array"/> from <see cref="Offset"/>, <see cref="Count"/> items.</summary>
internal struct ByteSegment<T> : IReadOnlyList<T>, IEquatable<ByteSegment<T>>
{
	public static readonly ByteSegment<T> Empty = new ByteSegment<T>(new T[0]);

	private readonly T[] array;

	private readonly int offset;

	private readonly int count;

	/// <summary>
	/// A null array passes on length 0, so the main constructor throws ArgumentNullException
	/// instead of a NullReferenceException being thrown here.
	/// </summary>
	public ByteSegment(T[] array)
		: this(array, 0, array?.Length ?? 0)
	{
	}

	/// <summary>
	/// The count is the rest of the array: length 10 and offset 4 give 6. Offset 11 gives -1, but
	/// the offset check fails first.
	/// </summary>
	public ByteSegment(T[] array, int offset)
		: this(array, offset, (array?.Length ?? 0) - offset)
	{
	}

	public ByteSegment(T[] array, int offset, int count)
	{
		if (array == null)
		{
			throw new ArgumentNullException("array");
		}
		if (offset < 0 || offset > array.Length)
		{
			throw new ArgumentOutOfRangeException("offset");
		}
		if (count < 0 || count > array.Length - offset)
		{
			throw new ArgumentOutOfRangeException("count");
		}
		this.array = array;
		this.offset = offset;
		this.count = count;
	}

	public T[] Array => array;

	public int Offset => offset;

	public int Count => count;

	public bool IsEmpty => count == 0;

	/// <summary>True for the default instance, which has no array behind it.</summary>
	public bool IsNull => array == null;

	/// <summary>True when the segment is one slice of one array (every segment is; none is built of child segments).</summary>
	public bool HasArray => array != null;

	public bool IsComposite => false;

	public ByteSegment<T>[] Children => new ByteSegment<T>[0];

	public T this[int index]
	{
		get
		{
			// The unsigned cast turns a negative index into a huge value, so one comparison
			// rejects both index < 0 and index >= count.
			if ((uint)index >= (uint)count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			return array[offset + index];
		}
		set
		{
			if ((uint)index >= (uint)count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			array[offset + index] = value;
		}
	}

	public ByteSegment<T> Slice(int start)
	{
		return Slice(start, count - start);
	}

	public ByteSegment<T> Slice(int start, int length)
	{
		if (start < 0 || start > count)
		{
			throw new ArgumentOutOfRangeException("start");
		}
		if (length < 0 || length > count - start)
		{
			throw new ArgumentOutOfRangeException("length");
		}
		// Only the default instance has a null array, and for it only Slice(0, 0) passes the
		// checks. Empty's array is then used so that the constructor does not throw.
		return new ByteSegment<T>(array ?? Empty.array, offset + start, length);
	}

	/// <summary>The segment as one contiguous slice.</summary>
	public ByteSegment<T> Normalize()
	{
		return this;
	}

	public T[] ToArray()
	{
		T[] result = new T[count];
		if (count > 0)
		{
			System.Array.Copy(array, offset, result, 0, count);
		}
		return result;
	}

	public void CopyTo(T[] destination, int destinationIndex)
	{
		if (count > 0)
		{
			System.Array.Copy(array, offset, destination, destinationIndex, count);
		}
	}

	public void CopyTo(ByteSegment<T> destination)
	{
		if (count > destination.count)
		{
			throw new ArgumentException("Destination is too short.", "destination");
		}
		CopyTo(destination.array, destination.offset);
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < count; i++)
		{
			yield return array[offset + i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public bool Equals(ByteSegment<T> other)
	{
		// Identity of the array, not its contents: equal bytes in two different arrays give
		// unequal segments.
		return array == other.array && offset == other.offset && count == other.count;
	}

	public override bool Equals(object obj)
	{
		return obj is ByteSegment<T> other && Equals(other);
	}

	public override int GetHashCode()
	{
		return ((array?.GetHashCode() ?? 0) * 31 + offset) * 31 + count;
	}

	public static bool operator ==(ByteSegment<T> left, ByteSegment<T> right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(ByteSegment<T> left, ByteSegment<T> right)
	{
		return !left.Equals(right);
	}

	public static implicit operator ByteSegment<T>(T[] array)
	{
		// A null array becomes the default instance (IsNull) instead of throwing, as the
		// constructor would.
		return array == null ? default(ByteSegment<T>) : new ByteSegment<T>(array);
	}

	public static implicit operator ArraySegment<T>(ByteSegment<T> segment)
	{
		return segment.array == null ? default(ArraySegment<T>) : new ArraySegment<T>(segment.array, segment.offset, segment.count);
	}

	public static implicit operator ByteSegment<T>(ArraySegment<T> segment)
	{
		return segment.Array == null ? default(ByteSegment<T>) : new ByteSegment<T>(segment.Array, segment.Offset, segment.Count);
	}
}
