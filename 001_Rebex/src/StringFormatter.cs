using System;
using System.Globalization;

/// <summary>
/// String helpers for messages: composite formatting and a few null-safe string searches.
/// </summary>
internal static class StringFormatter
{
	/// <summary>Formats a composite format string with the current culture.</summary>
	public static string Format(string format, params object[] args)
	{
		return string.Format(CultureInfo.CurrentCulture, format, args);
	}

	/// <summary>Formats a composite format string with the invariant culture.</summary>
	public static string InvariantFormat(string format, params object[] args)
	{
		return string.Format(CultureInfo.InvariantCulture, format, args);
	}

	/// <summary>True for null, an empty string, or a string of white space only.</summary>
	public static bool IsNullOrBlank(string value)
	{
		if (value == null)
			return true;
		for (int i = 0; i < value.Length; i++)
		{
			if (!char.IsWhiteSpace(value[i]))
				return false;
		}
		return true;
	}

	/// <summary>Index of the last occurrence of any of the characters, or -1 (also for a null string).</summary>
	public static int LastIndexOfAnyChar(string value, char[] chars)
	{
		if (value == null)
			return -1;
		return value.LastIndexOfAny(chars);
	}
}
