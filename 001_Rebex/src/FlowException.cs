/*
 * Defines an exception type with no members of its own; each of its four constructors hands its
 * arguments unchanged to Exception.
 */
using System;
using System.Runtime.Serialization;

internal class FlowException : Exception
{
	public FlowException ()
	{
	}

	public FlowException (string message)
		: base (message)
	{
	}

	public FlowException (string message, Exception innerException)
		: base (message, innerException)
	{
	}

	protected FlowException (SerializationInfo info, StreamingContext context)
		: base (info, context)
	{
	}
}
