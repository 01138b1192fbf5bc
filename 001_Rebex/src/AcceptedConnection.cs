using System.Net;
using System.Net.Sockets;

/// <summary>
/// A TCP connection a <see cref="ProxyTransport"/> has set up (connected or accepted): the socket
/// and its two ends.
/// </summary>
internal sealed class AcceptedConnection
{
	private readonly Socket socket;

	public AcceptedConnection(Socket socket)
	{
		this.socket = socket;
	}

	public Socket Socket
	{
		get { return socket; }
	}

	public EndPoint LocalEndPoint
	{
		get { return socket.LocalEndPoint; }
	}

	public EndPoint RemoteEndPoint
	{
		get { return socket.RemoteEndPoint; }
	}
}
