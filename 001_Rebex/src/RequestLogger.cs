/*
 * Builds a logging callback that writes a verbose TLS entry for each transformed object. The entry
 * holds the connection id, a request id taken from the session policy's hash code, and the
 * object's display string; the data flow history is added when the session is faulted. Message
 * text is built lazily through formatter delegates.
 */
using System;
using System.Threading.Tasks;

internal static class RequestLogger
{
	public static Func<object, ISessionContext, Task> CreateLogger(ILogSink log)
	{
		LoggingContext context = new LoggingContext();
		context.Log = log;
		if (context.Log == null)
		{
			throw new ArgumentNullException("log");
		}
		return context.LogRequestAsync;
	}

	private sealed class LoggingContext
	{
		public ILogSink Log;

		public Task LogRequestAsync(object payload, ISessionContext request)
		{
			LogMessageFormatter formatter = new LogMessageFormatter();
			formatter.Parent = this;
			formatter.Payload = payload;
			formatter.Request = request;
			// With logging off, nothing is formatted, although the formatter object has already
			// been created.
			if (Log.Level == Rebex.LogLevel.Off)
			{
				return TaskUtilities.CompletedTask;
			}
			LogHelper.Write(Log, Rebex.LogLevel.Verbose, "TLS", new Func<string>(formatter.FormatRequestDetails));
			// History is written only for a faulted session, as a second verbose entry.
			if (formatter.Request.IsFaulted)
			{
				LogHelper.Write(Log, Rebex.LogLevel.Verbose, "TLS", new Func<string>(formatter.FormatDataFlowHistory));
			}
			return TaskUtilities.CompletedTask;
		}

		private sealed class LogMessageFormatter
		{
			public LoggingContext Parent;

			public object Payload;

			public ISessionContext Request;

			public string FormatRequestDetails()
			{
				// The request id shown is Policy.GetHashCode(), not a stored identifier.
				return StringFormatter.Format("Connection Id: {0}; Request Id: {1}; Transformed Object: {2}.", new object[] { Request.Id, Request.Policy.GetHashCode(), ObjectStringExtensions.ToDisplayString(Payload) });
			}

			public string FormatDataFlowHistory()
			{
				return StringFormatter.Format("Data flow history:\n{0}", new object[] { Request.Describe() });
			}
		}
	}
}
