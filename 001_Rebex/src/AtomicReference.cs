using System;
using System.Threading;

/// <summary>A reference that is read and replaced atomically.</summary>
internal sealed class AtomicReference<T> where T : class
{
	private T value;

	public AtomicReference()
	{
	}

	public AtomicReference(T value)
	{
		this.value = value;
	}

	public T Value => Volatile.Read(ref value);

	public void Set(T newValue)
	{
		Volatile.Write(ref value, newValue);
	}

	/// <summary>Sets <paramref name="proposed"/> when <paramref name="condition"/>(current, proposed) holds, atomically against other writers.</summary>
	public bool TrySetIf(T proposed, Func<T, T, bool> condition)
	{
		if (condition == null)
		{
			throw new ArgumentNullException("condition");
		}
		while (true)
		{
			T current = Volatile.Read(ref value);
			if (!condition(current, proposed))
			{
				return false;
			}
			if (Interlocked.CompareExchange(ref value, proposed, current) == current)
			{
				return true;
			}
		}
	}

	public static explicit operator T(AtomicReference<T> reference)
	{
		return reference == null ? null : reference.Value;
	}
}
