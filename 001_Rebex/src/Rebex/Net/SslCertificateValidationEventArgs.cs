/*
 * Given to a handler of the server certificate validation event: the server name and the chain it
 * sent, with the checks that are to be skipped. The handler sets Result; left null, the
 * certificate verifier decides.
 */
using System;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	/// <summary>
	/// Arguments of the server certificate validation event.
	/// </summary>
	public class SslCertificateValidationEventArgs : EventArgs
	{
		private readonly TlsSocket socket;
		private readonly string serverName;
		private readonly CertificateChain certificateChain;
		private ValidationOptions options;
		private TlsCertificateAcceptance? result;

		internal SslCertificateValidationEventArgs(TlsSocket socket, string serverName, CertificateChain certificateChain)
		{
			this.socket = socket;
			this.serverName = serverName;
			this.certificateChain = certificateChain;
		}

		/// <summary>
		/// Gets the socket of the connection.
		/// </summary>
		public TlsSocket Socket
		{
			get { return socket; }
		}

		/// <summary>
		/// Gets the name of the server the connection was made to.
		/// </summary>
		public string ServerName
		{
			get { return serverName; }
		}

		/// <summary>
		/// Gets the certificate chain the server sent.
		/// </summary>
		public CertificateChain CertificateChain
		{
			get { return certificateChain; }
		}

		/// <summary>
		/// Gets the checks that are to be skipped.
		/// </summary>
		public ValidationOptions Options
		{
			get { return options; }
			protected set { options = value; }
		}

		/// <summary>
		/// Gets or sets the verdict; null leaves it to the certificate verifier.
		/// </summary>
		public TlsCertificateAcceptance? Result
		{
			get { return result; }
			set { result = value; }
		}
	}
}
