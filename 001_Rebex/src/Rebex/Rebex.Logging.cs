/*
 * Two log writers. TeeLogWriter copies the writers it gets into a list and forwards every Write
 * and Dispose call to each of them in order. TraceLogWriter overrides WriteMessage to send text to
 * System.Diagnostics.Trace. The TRACE symbol is defined so that the Trace.Write and Trace.Flush
 * calls are compiled in, since those methods are conditional on it.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace Rebex
{
	public class TeeLogWriter : ILogWriter, IDisposable
	{
		private List<ILogWriter> writers;

		private LogLevel level;

		public LogLevel Level
		{
			get
			{
				return this.level;
			}
			set
			{
				// Assigning a level overwrites the level of every inner writer, so writers that
				// started at different levels end up equal.
				this.level = value;
				List<ILogWriter>.Enumerator enumerator = this.writers.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						ILogWriter current = enumerator.Current;
						current.Level = this.level;
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}
		}

		public TeeLogWriter(IEnumerable<ILogWriter> writers)
		{
			if (writers == null)
			{
				throw new ArgumentNullException("writers", "At least one writer is required.");
			}
			this.writers = new List<ILogWriter>(writers);
			// Starting from LogLevel.Off, any writer with a lower Level replaces it, so the tee
			// takes the minimum of its writers' levels. An empty sequence leaves it at Off.
			this.level = LogLevel.Off;
			IEnumerator<ILogWriter> enumerator = writers.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ILogWriter current = enumerator.Current;
					// The list has already been copied, but a null entry still makes the
					// constructor throw before it finishes.
					if (current == null)
					{
						throw new InvalidOperationException("One of the supplied writers is null.");
					}
					if (current.Level < this.level)
					{
						this.level = current.Level;
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
		}

		public TeeLogWriter(params ILogWriter[] writers) : this((IEnumerable<ILogWriter>)writers)
		{
		}

		public void Write(LogLevel level, Type objectType, int objectId, string area, string message)
		{
			List<ILogWriter>.Enumerator enumerator = this.writers.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ILogWriter current = enumerator.Current;
					current.Write(level, objectType, objectId, area, message);
				}
			}
			finally
			{
				enumerator.Dispose();
			}
		}

		public void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
		{
			List<ILogWriter>.Enumerator enumerator = this.writers.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ILogWriter current = enumerator.Current;
					current.Write(level, objectType, objectId, area, message, buffer, offset, length);
				}
			}
			finally
			{
				enumerator.Dispose();
			}
		}

		/// <summary>
		/// Only inner writers that implement IDisposable are disposed. The list itself is kept, so
		/// later Write calls still reach them.
		/// </summary>
		public void Dispose()
		{
			List<ILogWriter>.Enumerator enumerator = this.writers.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ILogWriter current = enumerator.Current;
					IDisposable disposable = current as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				enumerator.Dispose();
			}
		}
	}
	public class TraceLogWriter : LogWriterBase
	{
		private bool closed;

		protected override bool IsClosed
		{
			get
			{
				return this.closed;
			}
		}

		public TraceLogWriter() : this(LogLevel.Info)
		{
		}

		public TraceLogWriter(LogLevel level)
		{
			base.Level = level;
		}

		protected override void Dispose(bool disposing)
		{
			// The closed flag makes the flush and base cleanup run only once, however many times
			// Dispose is called.
			if (!this.IsClosed)
			{
				Trace.Flush();
				base.Dispose(disposing);
				this.closed = true;
			}
		}

		protected override void WriteMessage(string message)
		{
			// After disposal, each write throws ObjectDisposedException, named after the runtime
			// type of the writer.
			if (this.IsClosed)
			{
				throw new ObjectDisposedException(base.GetType().Name);
			}
			Trace.Write(message);
		}
	}
}
