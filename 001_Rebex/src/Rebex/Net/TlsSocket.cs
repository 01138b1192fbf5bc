/*
 * The public face of a TLS connection that certificate verifiers and request handlers are given:
 * it carries the connection's parameters and is closed together with the connection.
 */
namespace Rebex.Net
{
	/// <summary>
	/// A TLS socket.
	/// </summary>
	public class TlsSocket
	{
		private TlsParameters parameters;
		private bool closed;

		public TlsSocket()
		{
			parameters = new TlsParameters();
		}

		/// <summary>
		/// Parameters of the connection.
		/// </summary>
		public TlsParameters Parameters
		{
			get { return parameters; }
			set { parameters = value ?? new TlsParameters(); }
		}

		/// <summary>
		/// Gets a value indicating whether the socket was closed.
		/// </summary>
		public bool IsClosed
		{
			get { return closed; }
		}

		/// <summary>
		/// Closes the socket.
		/// </summary>
		public void Close()
		{
			closed = true;
		}
	}
}
