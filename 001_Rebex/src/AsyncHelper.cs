using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Delegate helpers: binding the first argument, caching results, turning actions into
/// functions, and running clean-up steps so that one failing step does not stop the next.
/// </summary>
internal static class AsyncHelper
{
	#region Binding

	public static Func<T2, T3, T4, TResult> Bind<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> function, T1 arg1)
	{
		if (function == null)
			throw new ArgumentNullException("function");
		return (arg2, arg3, arg4) => function(arg1, arg2, arg3, arg4);
	}

	public static Func<T2, T3, TResult> Bind<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> function, T1 arg1)
	{
		if (function == null)
			throw new ArgumentNullException("function");
		return (arg2, arg3) => function(arg1, arg2, arg3);
	}

	public static Func<T2, TResult> Bind<T1, T2, TResult>(Func<T1, T2, TResult> function, T1 arg1)
	{
		if (function == null)
			throw new ArgumentNullException("function");
		return arg2 => function(arg1, arg2);
	}

	/// <summary>
	/// Binds the argument of a factory of two-argument functions. The factory is called on each
	/// call of the result, so it may hand out something that is set up only later.
	/// </summary>
	public static Func<T1, T2, TResult> Bind<T, T1, T2, TResult>(Func<T, Func<T1, T2, TResult>> factory, T arg)
	{
		if (factory == null)
			throw new ArgumentNullException("factory");
		return (arg1, arg2) => factory(arg)(arg1, arg2);
	}

	/// <summary>A predicate that holds when both predicates hold (the second is not asked when the first fails).</summary>
	public static Func<T, bool> And<T>(Func<T, bool> first, Func<T, bool> second)
	{
		if (first == null)
			throw new ArgumentNullException("first");
		if (second == null)
			throw new ArgumentNullException("second");
		return value => first(value) && second(value);
	}

	#endregion

	#region Caching

	/// <summary>A function that calls <paramref name="function"/> once, on its first call, and then returns the same value.</summary>
	public static Func<T> Memoize<T>(Func<T> function)
	{
		if (function == null)
			throw new ArgumentNullException("function");
		object syncRoot = new object();
		bool done = false;
		T value = default(T);
		return () =>
		{
			lock (syncRoot)
			{
				if (!done)
				{
					value = function();
					done = true;
				}
				return value;
			}
		};
	}

	/// <summary>A function that calls <paramref name="function"/> once per argument and then returns the stored value.</summary>
	public static Func<T, TResult> Memoize<TResult, T>(Func<T, TResult> function)
	{
		if (function == null)
			throw new ArgumentNullException("function");
		Dictionary<T, TResult> values = new Dictionary<T, TResult>();
		return key =>
		{
			TResult value;
			lock (values)
			{
				if (values.TryGetValue(key, out value))
					return value;
			}
			value = function(key);
			lock (values)
			{
				TResult stored;
				if (values.TryGetValue(key, out stored))
					return stored;
				values.Add(key, value);
			}
			return value;
		};
	}

	public static Func<T> Cacheable<T>(Func<T> function)
	{
		return Memoize(function);
	}

	public static Func<int> MemoizeInt(Func<int> function)
	{
		return Memoize(function);
	}

	public static Func<T, TResult> MemoizeExtensionEnumerate<T, TResult>(Func<T, TResult> function)
	{
		return Memoize<TResult, T>(function);
	}

	/// <summary>An operation that runs once: every call of the result returns the task of the first call.</summary>
	public static Func<Task> Build(Func<Task> operation)
	{
		return Memoize(operation);
	}

	#endregion

	#region Conversions

	public static Func<T, Unit> ToFunc<T>(Action<T> action)
	{
		if (action == null)
			throw new ArgumentNullException("action");
		return value =>
		{
			action(value);
			return Unit.Default;
		};
	}

	/// <summary>
	/// Wraps an asynchronous handler so that an exception it throws before returning its task comes
	/// back as a faulted task, and a null task as a completed one.
	/// </summary>
	public static Func<T1, T2, Task> ToTaskFunc<T1, T2>(Func<T1, T2, Task> handler)
	{
		if (handler == null)
			throw new ArgumentNullException("handler");
		return (arg1, arg2) => Run(() => handler(arg1, arg2));
	}

	#endregion

	#region Invocation

	/// <summary>Calls the function; an exception it throws comes back as a faulted task.</summary>
	public static Task Run(Func<Task> function)
	{
		try
		{
			return function() ?? TaskUtilities.CompletedTask;
		}
		catch (Exception ex)
		{
			TaskCompletionSource<object> source = new TaskCompletionSource<object>();
			source.SetException(ex);
			return source.Task;
		}
	}

	/// <summary>Calls the function; when it throws, returns what the handler makes of the exception.</summary>
	public static T squo<T>(Func<T> function, Func<Exception, T> handler)
	{
		try
		{
			return function();
		}
		catch (Exception ex)
		{
			return handler(ex);
		}
	}

	public static async Task TryCatchAsync(Func<Task> function, Func<Exception, Task> handler)
	{
		Exception error = null;
		try
		{
			await Run(function).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			error = ex;
		}
		if (error != null)
			await Run(() => handler(error)).ConfigureAwait(false);
	}

	/// <summary>Runs a clean-up step, ignoring its failure.</summary>
	public static void Invoke(Action action)
	{
		try
		{
			action();
		}
		catch
		{
		}
	}

	/// <summary>Runs an asynchronous clean-up step, ignoring its failure.</summary>
	public static async Task InvokeAsync(Func<Task> function)
	{
		try
		{
			await Run(function).ConfigureAwait(false);
		}
		catch
		{
		}
	}

	public static void SafeInvoke(Action action)
	{
		Invoke(action);
	}

	public static Task SafeInvokeAsync(Func<Task> function)
	{
		return InvokeAsync(function);
	}

	/// <summary>Awaits the task the function returns; a failure gives the default value.</summary>
	public static async Task<T> SafeInvokeResultAsync<T>(Func<Task<T>> function)
	{
		try
		{
			return await function().ConfigureAwait(false);
		}
		catch
		{
			return default(T);
		}
	}

	#endregion
}
