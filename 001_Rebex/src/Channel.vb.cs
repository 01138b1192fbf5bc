/*
 * Listens on one endpoint through a SocketSession and passes each incoming Socket to a single
 * subscriber, closing sockets that arrive while nobody is subscribed. The listener hands itself to
 * the session as its ISessionRunner, so Start and ReportError are how sockets and errors reach it.
 * ListenAsync, StopListeningAsync and CloseAsync move a Created, Open or Closed state through the
 * StateMachine: listening goes from Created to Open, stopping returns to Created, and closing is
 * final. Closing also completes and drops the subscriber.
 */
using Rebex;
using Rebex.Net;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Async channel.
/// </summary>
internal class SocketListener : ISessionRunner, IObservable<Socket>, IDisposable
{
	#region Nested types

	private enum ChannelState
	{
		Created,
		Open,
		Closed,
	}

	#endregion Nested types

	/// <summary>
	/// Underlying socket.
	/// </summary>
	private readonly SocketSession session;

	/// <summary>
	/// Observer of connection result.
	/// </summary>
	private IObserver<Socket> currentObserver;

	/// <summary>
	/// Current object state.
	/// </summary>
	private readonly StateMachine<ChannelState> stateMachine = new StateMachine<ChannelState>(ChannelState.Created);

	/// <summary>
	/// Constructor.
	/// </summary>
	public SocketListener(System.Net.EndPoint endPoint)
	{
		session = new SocketSession(endPoint, null, this);
	}

	#region Operations

	public void Dispose()
	{
		CloseAsync().Wait();
	}

	public Task CloseAsync()
	{
		return stateMachine.RunAsync((state, machine) =>
		{
			// Only an Open listener with a started session needs Release before the session is
			// disposed.
			if (state == ChannelState.Open)
			{
				if (session.IsStarted)
					session.Release();
			}

			// Skipped when the state is already Closed, so a second close or Dispose does not
			// dispose the session again.
			if (state != ChannelState.Closed)
				session.Dispose();
			machine(ChannelState.Closed);

			// Exchange hands the observer to exactly one caller, so OnCompleted runs at most once.
			var observer = Interlocked.Exchange(ref currentObserver, null);
			if (observer != null)
				observer.OnCompleted();

			return TaskUtilities.CompletedTask;
		});
	}

	public Task<System.Net.EndPoint> ListenAsync()
	{
		return stateMachine.RunAsync<System.Net.EndPoint>((state, machine) =>
		{
			switch (state)
			{
				case ChannelState.Created:
					session.StartConnect();
					machine(ChannelState.Open);
					break;

				case ChannelState.Open:
					// A second ListenAsync while Open starts nothing new and just returns the
					// current ChannelPeer.
					return TaskUtilities.FromResult(session.ChannelPeer);

				case ChannelState.Closed:
					throw NewObservableObjectDisposedException();

				default:
					throw new NotSupportedException();
			}

			return TaskUtilities.FromResult(session.ChannelPeer);
		});
	}

	public Task StopListeningAsync()
	{
		return stateMachine.RunAsync((state, machine) =>
		{
			switch (state)
			{
				case ChannelState.Created:
				case ChannelState.Closed:
					return TaskUtilities.CompletedTask;

				case ChannelState.Open:
					session.Release();
					// Returning to Created lets a later ListenAsync start the session again.
					machine(ChannelState.Created);
					break;

				default:
					throw new NotSupportedException();
			}

			return TaskUtilities.CompletedTask;
		});
	}

	IDisposable IObservable<Socket>.Subscribe(IObserver<Socket> observer)
	{
		return Subscribe(observer);
	}

	public IDisposable Subscribe(IObserver<Socket> observer)
	{
		// Succeeds only when no observer is set; a second subscriber gets an
		// InvalidOperationException until the first one unsubscribes or the listener closes.
		if (Interlocked.CompareExchange(ref currentObserver, observer, null) != null)
			throw new InvalidOperationException("Only one observer is supported.");
		return new ActionDisposable(OnUnsubscribed);
	}

	private ObjectDisposedException NewObservableObjectDisposedException()
	{
		return new ObjectDisposedException("ChannelObservable");
	}

	#endregion Operations

	#region ISessionRunner interface implementation

	void ISessionRunner.ReportError(LogLevel level, string description, Exception error)
	{
		// CompareExchange with null for both values is an atomic read of the field that leaves it
		// unchanged.
		var observer = Interlocked.CompareExchange(ref currentObserver, null, null);
		if (observer != null)
			observer.OnError(error);
	}

	void ISessionRunner.Start(Socket socket)
	{
		var observer = Interlocked.CompareExchange(ref currentObserver, null, null);
		// With no subscriber, the socket is shut down and closed, ignoring any failures, so it is
		// not left open.
		if (observer == null)
		{
			try
			{
				socket.Shutdown(SocketShutdown.Both);
				socket.Close();
			}
			catch
			{
			} // ignore all errors

			return;
		}
		observer.OnNext(socket);
	}

	#endregion ISessionRunner interface implementation

	private void OnUnsubscribed()
	{
		currentObserver = null;
	}
}

internal class IRemoteConnection
{
	private Task<IConnectionInfo> connectionTask;
	private Task<System.Net.EndPoint> localEndPointTask;

	public Task<IConnectionInfo> Connection { get { return connectionTask; } set { connectionTask = value; } }
	public Task<System.Net.EndPoint> LocalEndPoint { get { return localEndPointTask; } set { localEndPointTask = value; } }
}

internal class IConnectionInfo
{
	private ChannelBase session;
	private System.Net.EndPoint localEndPoint;
	private System.Net.EndPoint remoteEndPoint;

	public IConnectionInfo(ChannelBase channel, System.Net.EndPoint local, System.Net.EndPoint remote)
	{
		Session = channel;
		LocalEndPoint = local;
		RemoteEndPoint = remote;
	}

	public ChannelBase Session { get { return session; } set { session = value; } }
	public System.Net.EndPoint LocalEndPoint { get { return localEndPoint; } set { localEndPoint = value; } }
	public System.Net.EndPoint RemoteEndPoint { get { return remoteEndPoint; } set { remoteEndPoint = value; } }
}
