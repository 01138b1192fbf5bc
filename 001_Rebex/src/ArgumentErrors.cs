/*
 * CreateArgumentOutOfRange and OutOfRange both forward to ArgumentOutOfRange, so all three build
 * the same exception from a parameter name, the rejected value and a message.
 */
using System;

/// <summary>
/// Builds the exceptions thrown for bad arguments (the caller throws them).
/// </summary>
internal static class ArgumentErrors
{
	/// <summary>
	/// The value ends up in the exception's ActualValue.
	/// </summary>
	public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, object actualValue, string message)
	{
		return new ArgumentOutOfRangeException(paramName, actualValue, message);
	}

	public static ArgumentOutOfRangeException CreateArgumentOutOfRange(string paramName, object actualValue, string message)
	{
		return ArgumentOutOfRange(paramName, actualValue, message);
	}

	public static ArgumentOutOfRangeException OutOfRange(string paramName, object actualValue, string message)
	{
		return ArgumentOutOfRange(paramName, actualValue, message);
	}
}
