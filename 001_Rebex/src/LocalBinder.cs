using System.Net;
using System.Net.Sockets;

/// <summary>
/// Binds a socket to a local address and a port the system picks.
/// </summary>
internal static class LocalBinder
{
	public static void BindSocket(Socket socket, IPAddress address)
	{
		socket.Bind(new IPEndPoint(address, 0));
	}
}
