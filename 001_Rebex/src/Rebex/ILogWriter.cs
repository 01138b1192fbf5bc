/*
 * Logging sink with a settable Level threshold that accepts either a plain message or a message
 * together with a byte range taken from a buffer.
 */
using System;

namespace Rebex
{
	public interface ILogWriter
	{
		LogLevel Level { get; set; }

		void Write(LogLevel level, Type objectType, int objectId, string area, string message);

		void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length);
	}
}
