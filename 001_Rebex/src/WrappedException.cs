/*
 * An exception that carries another one and reuses its message by default.
 */
using System;

internal class WrappedException : Exception
{
	public WrappedException(Exception inner)
		: this(inner.Message, inner)
	{
	}

	public WrappedException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
