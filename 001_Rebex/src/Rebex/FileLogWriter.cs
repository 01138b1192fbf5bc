/*
 * Opens the file in append mode, creating it if needed, and lets others read it while it is open.
 * Each formatted entry is written under a lock that Dispose shares, so a write either finishes
 * before the close or throws ObjectDisposedException.
 */
using System;
using System.IO;
using System.Text;

namespace Rebex
{
	/// <summary>
	/// Appends the log to a text file (UTF-8); every entry is flushed as it is written.
	/// </summary>
	public class FileLogWriter : LogWriterBase
	{
		private readonly object syncRoot = new object();

		private StreamWriter writer;

		public FileLogWriter(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
			writer = new StreamWriter(stream, new UTF8Encoding(false));
			writer.AutoFlush = true;
			// Keeps everything down to Debug, where the base keeps Info and above.
			Level = LogLevel.Debug;
		}

		protected override bool IsClosed
		{
			get { return writer == null; }
		}

		protected override void Dispose(bool disposing)
		{
			lock (syncRoot)
			{
				if (writer != null)
				{
					writer.Close();
					writer = null;
				}
			}
			base.Dispose(disposing);
		}

		protected override void WriteMessage(string message)
		{
			lock (syncRoot)
			{
				if (writer == null)
					throw new ObjectDisposedException(GetType().Name);
				writer.Write(message);
			}
		}
	}
}
