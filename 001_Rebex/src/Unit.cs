using System;

/// <summary>The type with one value: the result of an operation that returns nothing.</summary>
internal struct Unit : IEquatable<Unit>
{
	public static readonly Unit Default = default(Unit);

	public bool Equals(Unit other)
	{
		return true;
	}

	public override bool Equals(object obj)
	{
		return obj is Unit;
	}

	public override int GetHashCode()
	{
		return 0;
	}

	public override string ToString()
	{
		return "()";
	}
}
