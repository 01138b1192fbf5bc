using System;
using System.Globalization;
using Rebex;

/// <summary>
/// Helpers the engine logs through an <see cref="ILogSink"/> with; a message is formatted only
/// when the sink's level lets it through.
/// </summary>
internal static class LogHelper
{
	public static bool IsEnabled(ILogSink log, LogLevel level)
	{
		return log != null && log.Level <= level;
	}

	public static void Write(ILogSink log, LogLevel level, string area, string format, params object[] args)
	{
		if (!IsEnabled(log, level))
			return;

		string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		log.Write(level, area, message);
	}

	public static void Write(ILogSink log, LogLevel level, string area, Func<string> getMessage)
	{
		if (!IsEnabled(log, level))
			return;

		log.Write(level, area, getMessage());
	}

	public static void WriteData(ILogSink log, LogLevel level, string area, string message, ByteSegment<byte> data)
	{
		if (!IsEnabled(log, level))
			return;

		if (data.Array == null)
			log.Write(level, area, message);
		else
			log.Write(level, area, message, data.Array, data.Offset, data.Count);
	}
}
