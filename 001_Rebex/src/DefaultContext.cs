using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// A context for operations that belong to no read or write request (e.g. the channel's own actions):
/// its policy is a request of its own that nothing waits for; no logging, no data flow history.
/// </summary>
internal class DefaultContext : ISessionContext
{
	private static readonly DefaultContext instance = new DefaultContext();

	private readonly ConcurrentDictionary<object, object> properties = new ConcurrentDictionary<object, object>();

	private readonly ApplicationDataChannel request = new ApplicationDataChannel(default(ByteSegment<byte>), 0, 0, new CancellationTokenSource());

	public static DefaultContext Instance
	{
		get { return instance; }
	}

	public int Id
	{
		get { return 0; }
	}

	public string Name
	{
		get { return "TLS"; }
	}

	public ILogSink Logger
	{
		get { return NullLogWriter.Instance; }
	}

	public IRetryPolicy Policy
	{
		get { return request; }
	}

	public bool IsActive
	{
		get { return false; }
	}

	public ConcurrentDictionary<object, object> Properties
	{
		get { return properties; }
	}

	public IEnumerable<FlowRecord> Messages
	{
		get { return Enumerable.Empty<FlowRecord>(); }
	}

	public bool IsClosed
	{
		get { return false; }
	}

	public bool IsFaulted
	{
		get { return false; }
	}

	public void Post(FlowRecord record)
	{
		if (record == null)
			throw new ArgumentNullException("record");
	}

	public void Post(IOperation operation, object state)
	{
		if (operation == null)
			throw new ArgumentNullException("operation");
	}

	public string Describe()
	{
		return string.Format("ConnectionId: {0}, NetworkProtocol: {1}", Id, Name);
	}

	public override string ToString()
	{
		return Describe();
	}
}
