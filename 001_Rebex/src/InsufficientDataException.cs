using System;

/// <summary>Thrown when a reader needs more bytes than the data it was given holds.</summary>
internal class InsufficientDataException : Exception
{
	public InsufficientDataException(string message)
		: base(message)
	{
	}
}
