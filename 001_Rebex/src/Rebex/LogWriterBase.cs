/*
 * Every Write overload first drops entries below Level. It then builds one text block with
 * AppendHeader, plus AppendDump for the overloads that take a buffer, and hands it to WriteMessage
 * in a single call. The shorter overloads forward with no object type and id 0, so the header
 * leaves out the type and id. A subclass only supplies WriteMessage and may override Dispose and
 * IsClosed.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Rebex
{
	/// <summary>
	/// Base of the log writers. Turns each entry into text lines (time stamp, level, source and
	/// message, plus a hex dump of the data when there is some) and hands them to WriteMessage.
	/// Serves both the public ILogWriter and the engine's ILogSink.
	/// </summary>
	public abstract class LogWriterBase : ILogWriter, ILogSink, IDisposable
	{
		private const int BytesPerLine = 16;

		private LogLevel level;

		protected LogWriterBase()
		{
			level = LogLevel.Info;
		}

		public LogLevel Level
		{
			get { return level; }
			set { level = value; }
		}

		protected virtual bool IsClosed
		{
			get { return false; }
		}

		public void Write(LogLevel level, Type objectType, int objectId, string area, string message)
		{
			if (level < this.level)
				return;

			StringBuilder sb = new StringBuilder();
			AppendHeader(sb, level, objectType, objectId, area, message);
			WriteMessage(sb.ToString());
		}

		public void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
		{
			if (level < this.level)
				return;

			StringBuilder sb = new StringBuilder();
			AppendHeader(sb, level, objectType, objectId, area, message);
			// A null buffer gives a header-only entry.
			if (buffer != null)
				AppendDump(sb, buffer, offset, length);
			WriteMessage(sb.ToString());
		}

		public void Write(LogLevel level, string area, string message)
		{
			Write(level, null, 0, area, message);
		}

		public void Write(LogLevel level, string area, string message, byte[] buffer, int offset, int length)
		{
			Write(level, null, 0, area, message, buffer, offset, length);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		protected abstract void WriteMessage(string message);

		private static void AppendHeader(StringBuilder sb, LogLevel level, Type objectType, int objectId, string area, string message)
		{
			// The header holds local time, formatted the same in every culture, then the level,
			// the optional type name with its id in parentheses, the managed thread id in
			// brackets, and the optional area followed by a colon.
			sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
			sb.Append(' ');
			sb.Append(level.ToString());
			sb.Append(' ');
			if (objectType != null)
			{
				sb.Append(objectType.Name);
				sb.Append('(').Append(objectId.ToString(CultureInfo.InvariantCulture)).Append(')');
			}
			sb.Append('[').Append(Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture)).Append(']');
			sb.Append(' ');
			if (!string.IsNullOrEmpty(area))
				sb.Append(area).Append(": ");
			sb.Append(message);
			sb.Append(Environment.NewLine);
		}

		private static void AppendDump(StringBuilder sb, byte[] buffer, int offset, int length)
		{
			// Each dump line covers 16 bytes: the offset within the dump in four hex digits,
			// sixteen hex pairs with blanks padding a short last line, then the bytes as text with
			// non-printable values shown as dots. For 20 bytes, the second line starts at 0010 and
			// holds four pairs.
			for (int line = 0; line < length; line += BytesPerLine)
			{
				int count = Math.Min(BytesPerLine, length - line);
				sb.Append(' ');
				sb.Append(line.ToString("X4", CultureInfo.InvariantCulture));
				sb.Append(" |");
				for (int i = 0; i < BytesPerLine; i++)
				{
					if (i < count)
						sb.Append(buffer[offset + line + i].ToString("X2", CultureInfo.InvariantCulture));
					else
						sb.Append("  ");
					// A '|' follows the sixteenth pair. A '-' sits between the eighth and ninth
					// pairs only when that line has a ninth byte; otherwise a space is used.
					sb.Append(i == BytesPerLine - 1 ? '|' : (i == 7 && i < count - 1 ? '-' : ' '));
				}
				sb.Append(' ');
				for (int i = 0; i < count; i++)
				{
					byte b = buffer[offset + line + i];
					sb.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
				}
				sb.Append(Environment.NewLine);
			}
		}
	}
}
