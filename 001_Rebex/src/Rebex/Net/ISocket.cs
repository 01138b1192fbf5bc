using System.Net;
using System.Net.Sockets;

namespace Rebex.Net
{
	/// <summary>
	/// A stream socket as the library uses it: connect, send, receive, poll, shut down and close.
	/// </summary>
	public interface ISocket
	{
		int Timeout { get; set; }

		bool Connected { get; }

		EndPoint LocalEndPoint { get; }

		EndPoint RemoteEndPoint { get; }

		void Connect(EndPoint remoteEP);

		void Connect(string serverName, int serverPort);

		bool Poll(int microSeconds, SocketSelectMode mode);

		int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags);

		int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags);

		void Shutdown(SocketShutdown how);

		void Close();
	}
}
