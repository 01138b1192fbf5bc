/*
 * Builds three string predicates once, when the class is first used: a not-null-or-empty check,
 * and two that join it with a case-insensitive prefix test for "rsa" or "dsa" through
 * AsyncHelper.And.
 */
using System;

internal static class AlgorithmNamePredicates
{
	private static Func<string, bool> isNamed;

	private static Func<string, bool> isRsaName;

	private static Func<string, bool> isDsaName;

	public static Func<string, bool> IsNamed
	{
		get
		{
			return isNamed;
		}
		private set
		{
			isNamed = value;
		}
	}

	public static Func<string, bool> IsRsaName
	{
		get
		{
			return isRsaName;
		}
		private set
		{
			isRsaName = value;
		}
	}

	public static Func<string, bool> IsDsaName
	{
		get
		{
			return isDsaName;
		}
		private set
		{
			isDsaName = value;
		}
	}

	static AlgorithmNamePredicates()
	{
		Initialize();
	}

	private static void Initialize()
	{
		// IsNamed must be set first, because the next two lines read it through the property; if
		// the order changed they would combine a null predicate.
		IsNamed = IsNotEmpty;
		IsRsaName = AsyncHelper.And<string>(IsNamed, StartsWithRsa);
		IsDsaName = AsyncHelper.And<string>(IsNamed, StartsWithDsa);
	}

	private static bool StartsWithDsa(string name)
	{
		// Lower-casing makes the prefix test case-insensitive, so "DSA-SHA1" becomes "dsa-sha1"
		// and matches.
		return name.ToLower().StartsWith("dsa");
	}

	private static bool StartsWithRsa(string name)
	{
		return name.ToLower().StartsWith("rsa");
	}

	private static bool IsNotEmpty(string name)
	{
		return !string.IsNullOrEmpty(name);
	}
}
