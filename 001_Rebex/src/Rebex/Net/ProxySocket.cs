/*
 * Adapts a ProxyTransport to the ISocketExt interface without holding a socket of its own, because
 * every member reads the socket from the transport's current connection. Connect checks its
 * arguments and hands the endpoint to the transport. After that, endpoint, poll, send, receive and
 * shutdown calls go through ConnectedSocket, which throws until a connection exists. BeginConnect
 * runs the synchronous Connect on a Task that doubles as the IAsyncResult, and EndConnect waits on
 * that task.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Rebex.Net
{
	/// <summary>
	/// A TCP socket that reaches its peer through a <see cref="ProxyTransport"/>: a direct
	/// connection (<see cref="TcpProxyTransport"/>) or a tunnel through an HTTP proxy
	/// (<see cref="HttpProxyTransport"/>). Once connected, it sends and
	/// receives on the transport's socket.
	/// </summary>
	public class ProxySocket : ISocketExt, IDisposable
	{
		private readonly ProxyTransport transport;

		public ProxySocket() : this(new TcpProxyTransport())
		{
		}

		/// <summary>A socket that connects through the given transport (e.g. an <see cref="HttpProxyTransport"/>).</summary>
		internal ProxySocket(ProxyTransport transport)
		{
			if (transport == null)
				throw new ArgumentNullException("transport");
			this.transport = transport;
		}

		/// <summary>The connected System.Net.Sockets.Socket, or null before connecting.</summary>
		public Socket Socket
		{
			get
			{
				// Read again on each access, so it follows whatever connection the transport
				// holds; it is null until the transport has one.
				AcceptedConnection connection = transport.Connection;
				return connection == null ? null : connection.Socket;
			}
		}

		public int Timeout
		{
			get { return transport.Timeout; }
			set
			{
				transport.Timeout = value;
				Socket socket = Socket;
				if (socket != null)
				{
					// Non-positive timeouts become 0, which System.Net sockets treat as no
					// timeout; for example -1 sets both timeouts to 0.
					socket.SendTimeout = value > 0 ? value : 0;
					socket.ReceiveTimeout = value > 0 ? value : 0;
				}
			}
		}

		public bool Connected
		{
			get
			{
				Socket socket = Socket;
				return socket != null && socket.Connected;
			}
		}

		public EndPoint LocalEndPoint
		{
			get { return ConnectedSocket.LocalEndPoint; }
		}

		public EndPoint RemoteEndPoint
		{
			get { return ConnectedSocket.RemoteEndPoint; }
		}

		public int Available
		{
			get { return ConnectedSocket.Available; }
		}

		public void Connect(EndPoint remoteEP)
		{
			if (remoteEP == null)
				throw new ArgumentNullException("remoteEP");
			// Refuses a second connect while the transport still has a connection.
			if (Socket != null)
				throw new InvalidOperationException(SocketErrorMessages.SocketAlreadyConnected);

			transport.Connect(remoteEP);
		}

		public void Connect(string serverName, int serverPort)
		{
			if (serverName == null)
				throw new ArgumentNullException("serverName");

			// The name goes to the transport unresolved inside a DnsEndPoint, so resolving it is
			// left to the transport.
			Connect(new DnsEndPoint(serverName, serverPort));
		}

		public IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
		{
			return Start(() => Connect(remoteEP), callback, state);
		}

		public IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state)
		{
			return Start(() => Connect(serverName, serverPort), callback, state);
		}

		public void EndConnect(IAsyncResult asyncResult)
		{
			Task task = asyncResult as Task;
			if (task == null)
				throw new ArgumentException("The IAsyncResult object was not returned from the corresponding asynchronous method.", "asyncResult");

			// GetResult waits for the connect task and rethrows its exception directly rather than
			// wrapped in an AggregateException.
			task.GetAwaiter().GetResult();
		}

		public bool Poll(int microSeconds, SocketSelectMode mode)
		{
			return ConnectedSocket.Poll(microSeconds, mode.ToSelectMode());
		}

		public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			return ConnectedSocket.Send(buffer, offset, size, socketFlags);
		}

		public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			return ConnectedSocket.Receive(buffer, offset, size, socketFlags);
		}

		public void Shutdown(SocketShutdown how)
		{
			ConnectedSocket.Shutdown(how);
		}

		public void Close()
		{
			// The socket is closed before the transport; with no connection, only the transport is
			// closed.
			Socket socket = Socket;
			if (socket != null)
				socket.Close();
			transport.Close();
		}

		public void Dispose()
		{
			Close();
		}

		private Socket ConnectedSocket
		{
			get
			{
				Socket socket = Socket;
				if (socket == null)
					throw new InvalidOperationException(SocketErrorMessages.SocketNotConnected);
				return socket;
			}
		}

		private static IAsyncResult Start(Action connect, AsyncCallback callback, object state)
		{
			// Passing state to StartNew makes it the task's AsyncState, as IAsyncResult callers
			// expect. The callback runs after the connect finishes, whether it succeeded or
			// failed, and receives the task.
			Task task = Task.Factory.StartNew(_ => connect(), state);
			if (callback != null)
				task.ContinueWith(completed => callback(completed));
			return task;
		}
	}
}
