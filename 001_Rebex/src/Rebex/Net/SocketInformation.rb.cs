/*
 * Exposes the local and remote endpoints of an ISocket as a read-only view, reading them from the
 * wrapped socket on every access instead of caching them.
 */
using System.Net;
using System.Net.Sockets;


namespace Rebex.Net
{
	/// <summary>
	/// This class represents the read-only network information of the socket.
	/// </summary>

	public class SocketInformation
	{
		#region Properties

		/// <summary>
		/// Gets the System.Net.EndPoint of the local computer, representing the address that local programs should bind to for connecting to a remote host.
		/// </summary>
		public System.Net.EndPoint LocalEndPoint
		{
			get { return innerSocket.LocalEndPoint; }
		}

		/// <summary>
		/// Gets the System.Net.EndPoint of the remote computer. The System.Net.EndPoint class is the abstract base class for all other endpoints.
		/// </summary>
		public System.Net.EndPoint RemoteEndPoint
		{
			get { return innerSocket.RemoteEndPoint; }
		}

		#endregion Properties

		#region Variables

		/// <summary>
		/// Set once in the constructor and never replaced, so both properties always query the same
		/// socket.
		/// </summary>
		readonly ISocket innerSocket;

		#endregion Variables

		#region Constructors, Destructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="socket">The socket.</param>
		public SocketInformation(ISocket socket)
		{
			// No null check is made here; with a null socket, reading either property throws a
			// NullReferenceException.
			innerSocket = socket;
		}

		#endregion Constructors, Destructors
	}
}
