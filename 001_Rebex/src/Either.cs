/*
 * Holds exactly one of two values, chosen by the constructor that ran, and gives it out only
 * through Match, which calls the function for the stored side. Equals and GetHashCode look only at
 * the stored side, so a left and a right are never equal. The implicit conversion lets a TRight be
 * returned where an Either is expected.
 */
using System;
using System.Collections.Generic;

/// <summary>One of two values: a <typeparamref name="TLeft"/> (an error, by use) or a <typeparamref name="TRight"/>.</summary>
internal sealed class Either<TLeft, TRight> : IEquatable<Either<TLeft, TRight>>
{
	private readonly TLeft left;

	private readonly TRight right;

	/// <summary>
	/// Fixed by the constructor that ran; the field for the other side keeps its type's default
	/// value.
	/// </summary>
	private readonly bool isLeft;

	public Either(TLeft left)
	{
		this.left = left;
		isLeft = true;
	}

	public Either(TRight right)
	{
		this.right = right;
		isLeft = false;
	}

	public bool IsLeft => isLeft;

	public TResult Match<TResult>(Func<TLeft, TResult> leftFunc, Func<TRight, TResult> rightFunc)
	{
		if (leftFunc == null)
		{
			throw new ArgumentNullException("leftFunc");
		}
		if (rightFunc == null)
		{
			throw new ArgumentNullException("rightFunc");
		}
		return isLeft ? leftFunc(left) : rightFunc(right);
	}

	public bool Equals(Either<TLeft, TRight> other)
	{
		if (other is null || isLeft != other.isLeft)
		{
			return false;
		}
		return isLeft ? EqualityComparer<TLeft>.Default.Equals(left, other.left) : EqualityComparer<TRight>.Default.Equals(right, other.right);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as Either<TLeft, TRight>);
	}

	public override int GetHashCode()
	{
		return isLeft ? EqualityComparer<TLeft>.Default.GetHashCode(left) : EqualityComparer<TRight>.Default.GetHashCode(right);
	}

	public static implicit operator Either<TLeft, TRight>(TRight right)
	{
		return new Either<TLeft, TRight>(right);
	}
}
