using System;
using System.Net;

namespace Rebex.Net
{
	/// <summary>
	/// What a socket offers beyond <see cref="ISocket"/>: the number of bytes ready to read and
	/// asynchronous connect.
	/// </summary>
	public interface ISocketExt : ISocket
	{
		int Available { get; }

		IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state);

		IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state);

		void EndConnect(IAsyncResult asyncResult);
	}
}
