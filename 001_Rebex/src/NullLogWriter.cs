/*
 * Log writer that discards every message, with its level set to Off. The constructor is private,
 * so all callers share the single Instance.
 */
using Rebex;

internal class NullLogWriter : LogWriterBase, ILogSink
{
	private NullLogWriter() : base()
	{
		base.Level = LogLevel.Off;
	}

	public void Write(LogLevel level, string area, string message)
	{
	}

	public void Write(LogLevel level, string area, string message, byte[] buffer, int offset, int length)
	{
	}

	protected override void WriteMessage(string message)
	{
	}

	public static readonly NullLogWriter Instance = new NullLogWriter();
}
