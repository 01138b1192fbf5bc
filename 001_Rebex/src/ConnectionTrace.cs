using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// An implementation of <see cref="ISessionContext"/> that can record
/// the data flow history of a connection.
/// </summary>
internal class ConnectionTrace
	: ISessionContext
{
	readonly ConcurrentQueue<FlowRecord> dataFlowHistory;
	ConcurrentDictionary<object, object> extensionData;
	int connectionId;
	string networkProtocol;
	ILogSink log;
	IRetryPolicy request;
	bool saveDataFlowHistory;

	/// <summary>
	/// Initializes a new instance of the <see cref="ConnectionTrace"/> class.
	/// </summary>
	/// <param name="connectionId">The id of the connection that is contained in this instance.</param>
	/// <param name="networkProtocol">The network protocol of the connection that is contained in this instance.</param>
	/// <param name="log">An object publishing debugging messages.</param>
	ConnectionTrace (int connectionId, string networkProtocol,
		IRetryPolicy request, bool saveDataFlowHistory, ILogSink log)
	{
		if (request == null)
			throw new ArgumentNullException ("request");
		if (String.IsNullOrEmpty (networkProtocol))
			throw new ArgumentException ("networkProtocol");
		if (log == null)
			throw new ArgumentNullException ("log");

		this.Id = connectionId;
		this.Name = networkProtocol;
		this.log = log;
		this.request = request;
		this.saveDataFlowHistory = saveDataFlowHistory;

		if (this.saveDataFlowHistory)
			this.dataFlowHistory = new ConcurrentQueue<FlowRecord> ();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ConnectionTrace"/> class.
	/// </summary>
	/// <param name="connectionId">The id of the connection that is contained in this instance.</param>
	/// <param name="networkProtocol">The network protocol of the connection that is contained in this instance.</param>
	public ConnectionTrace (int connectionId, string networkProtocol,
		IRetryPolicy request, bool saveDataFlowHistory)
		: this (connectionId, networkProtocol, request, saveDataFlowHistory, NullLogWriter.Instance)
	{
	}

	/// <summary>
	/// Records the specified flow record when history is saved.
	/// </summary>
	/// <param name="pair">The flow record.</param>
	public virtual void Post (FlowRecord pair)
	{
		if (pair == null)
			throw new ArgumentNullException ("pair");
		if(this.saveDataFlowHistory)
			this.dataFlowHistory.Enqueue (pair);
	}

	/// <summary>
	/// Records the specified node and data.
	/// </summary>
	/// <param name="node">Node.</param>
	/// <param name="data">Data.</param>
	public virtual void Post (IOperation node, object data)
	{
		if (node == null)
			throw new ArgumentNullException ("node");
		this.Post (new FlowRecord (node, data));
	}

	/// <summary>
	/// Describes the recorded data flow history.
	/// </summary>
	public virtual string Describe ()
	{
		if (!this.saveDataFlowHistory)
			return String.Empty;

		var index = 0;
		var historyQuery = this.Messages;
		return historyQuery.Aggregate (
			new StringBuilder(), (sb, dfa) => sb.AppendFormat (
				"{0}" +
				"  SequenceId: {1}, NodeId: {2}, Result: {3}.",
				index <= 0 ? "" : "\n", index++, dfa.NodeId, dfa.Result),
			sb => sb.ToString ());
	}

	/// <summary>
	/// Gets the connection identifier.
	/// </summary>
	/// <value>The connection identifier.</value>
	public int Id {
		get {
			return this.connectionId;
		}
		private set {
			this.connectionId = value;
		}
	}

	/// <summary>
	/// Gets the network protocol.
	/// </summary>
	/// <value>The network protocol.</value>
	public string Name {
		get {
			return this.networkProtocol;
		}
		private set {
			this.networkProtocol = value;
		}
	}

	public ILogSink Logger {
		get {
			return this.log;
		}
		private set {
			this.log = value;
		}
	}

	public IRetryPolicy Policy {
		get {
			return request;
		}
		private set {
			request = value;
		}
	}

	public bool IsActive {
		get {
			return this.saveDataFlowHistory;
		}
		private set {
			this.saveDataFlowHistory = value;
		}
	}

	public ConcurrentDictionary<object, object> Properties {
		get {
			var extensionData = this.extensionData;
			if (extensionData == null) {
				var newExtensionData = new ConcurrentDictionary<object, object> ();
				System.Threading.Interlocked.CompareExchange (
					ref this.extensionData,
					newExtensionData,
					null);
			}
			return this.extensionData;
		}
	}

	public IEnumerable<FlowRecord> Messages {
		get {
			if (!this.saveDataFlowHistory)
				return Enumerable.Empty<FlowRecord> ();
			return this.dataFlowHistory.ToArray ();
		}
	}

	public bool IsFaulted {
		get {
			if (!this.saveDataFlowHistory)
				return false;
			return this.dataFlowHistory.Count != 0;
		}
	}

	public bool IsClosed {
		get { return false; }
	}

	public override string ToString ()
	{
		return string.Format ("ConnectionId: {0}, NetworkProtocol: {1}, Request: {2}, DataFlowHistory: {3}",
			Id, Name, Policy, IsActive);
	}

	/// <summary>
	/// Creates a context that does not save data flow history.
	/// </summary>
	/// <returns>The context.</returns>
	/// <param name="connectionId">Connection identifier.</param>
	/// <param name="networkProtocol">Network protocol.</param>
	/// <param name="log">Log.</param>
	public static ISessionContext Create (int connectionId, string networkProtocol, ILogSink log, IRetryPolicy request)
	{
		return CreateWithHistory (connectionId, networkProtocol, log, false, request);
	}

	/// <summary>
	/// Creates a context.
	/// </summary>
	/// <returns>The context.</returns>
	/// <param name="connectionId">Connection identifier.</param>
	/// <param name="networkProtocol">Network protocol.</param>
	/// <param name="log">Log.</param>
	/// <param name="saveDataFlowHistory">If set to <c>true</c> save data flow history.</param>
	public static ISessionContext CreateWithHistory (int connectionId, string networkProtocol, ILogSink log,
		bool saveDataFlowHistory, IRetryPolicy request)
	{
		return new ConnectionTrace (connectionId, networkProtocol, request, saveDataFlowHistory, log);
	}
}
