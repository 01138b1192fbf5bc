/*
 * Per-session context with an id, name, logger, retry policy and a concurrent property bag. It
 * accepts posted flow records, or operations with state, and reports whether the session is
 * active, closed or faulted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

internal interface ISessionContext
{
	int Id { get; }

	String Name { get; }

	ILogSink Logger { get; }

	IRetryPolicy Policy { get; }

	bool IsActive { get; }

	ConcurrentDictionary<object, object> Properties { get; }

	IEnumerable<FlowRecord> Messages { get; }

	void Post(FlowRecord record);

	void Post(IOperation operation, object state);

	String Describe();

	bool IsClosed { get; }

	bool IsFaulted { get; }
}
