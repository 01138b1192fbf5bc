/*
 * Rethrows an exception after optionally calling non-public Exception methods that are looked up
 * by reflection once, at type initialization. A failed lookup or a failed invoked call is
 * swallowed and treated as absent, so PreserveAndThrow always ends by throwing the exception it
 * was given.
 */
using System;
using System.Security;
using System.Reflection;

internal static class ExceptionHelper
{
	private static readonly MethodInfo isImmutableAgileExceptionMethod;

	private static readonly MethodInfo prepareForRemotingMethod;

	public static void PreserveAndThrow(this Exception exception)
	{
		PrepareForForeignExceptionRaise(exception);
	}

	[SecuritySafeCritical]
	private static void PrepareForForeignExceptionRaise(Exception ex)
	{
		// If IsImmutableAgileException is unavailable or throws, this check reports false, so the
		// prepare step still runs.
		if (!IsImmutableAgileException(ex))
		{
			PrepareForRemoting();
		}

		throw ex;
	}

	private static bool IsImmutableAgileException(Exception ex)
	{
		if (isImmutableAgileExceptionMethod != null)
		{
			try
			{
				return (bool) isImmutableAgileExceptionMethod.Invoke(null, new object[]{ex});
			}
			catch
			{
			}
		}

		return false;
	}

	private static void PrepareForRemoting()
	{
		if (prepareForRemotingMethod != null)
		{
			try
			{
				prepareForRemotingMethod.Invoke(null, null);
			}
			catch
			{
			}
		}
	}

	private static MethodInfo GetPrivateMethod(string name, BindingFlags flags)
	{
		try
		{
			return typeof(Exception).GetMethod(name, flags);
		}
		catch
		{
		}

		return null;
	}

	static ExceptionHelper()
	{
		MethodInfo immutableCheck = GetPrivateMethod("IsImmutableAgileException", BindingFlags.Static | BindingFlags.NonPublic);
		isImmutableAgileExceptionMethod = immutableCheck;

		// The second name is tried only when the first lookup returns null, and either lookup may
		// leave the field null.
		MethodInfo prepare = GetPrivateMethod("PrepareForForeignExceptionRaise", BindingFlags.Static | BindingFlags.NonPublic);
		if (prepare == null)
		{
			prepare = GetPrivateMethod("PrepForRemoting", BindingFlags.Static | BindingFlags.NonPublic);
		}
		prepareForRemotingMethod = prepare;
	}
}
