using Rebex.Net;

/// <summary>
/// Tells whether a socket's connection is alive: a socket that is readable with nothing to read
/// has been closed by the peer.
/// </summary>
internal static class SocketStateProvider
{
	public static SocketState GetState(ISocket socket)
	{
		if (socket == null || !socket.Connected)
			return SocketState.NotConnected;

		ISocketExt ext = socket as ISocketExt;
		if (ext != null && socket.Poll(0, SocketSelectMode.SelectRead) && ext.Available == 0)
			return SocketState.NotConnected;

		return SocketState.Connected;
	}
}
