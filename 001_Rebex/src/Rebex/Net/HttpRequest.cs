/*
 * GetRequestStream hands out a view of one in-memory buffer, so everything written before
 * GetResponse is sent as the body. GetResponse checks ContentLength and opens a connection through
 * HttpConnection with the creator. It writes the head built by BuildHead and then the body, reads
 * the answer with HttpResponse.Read, and drains the rest of the connection. Failures become
 * WebException with status ProtocolError, Timeout or ConnectFailure, and the request and the
 * response are logged through the creator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rebex.Net
{
	/// <summary>
	/// One HTTP/1.1 request over the library's own connection (TLS for https://). The body written to
	/// the request stream is sent by GetResponse.
	/// </summary>
	public class HttpRequest : WebRequest
	{
		private readonly HttpRequestCreator creator;
		private readonly Uri uri;
		private readonly WebHeaderCollection headers = new WebHeaderCollection();
		private MemoryStream body;

		internal HttpRequest(HttpRequestCreator creator, Uri uri)
		{
			this.creator = creator;
			this.uri = uri;
			Method = "GET";
			// Timeout is in milliseconds. A ContentLength of -1 means the body length is not
			// checked.
			Timeout = 100000;
			ContentLength = -1;
		}

		public override Uri RequestUri => uri;

		public override string Method { get; set; }

		public override int Timeout { get; set; }

		public override string ContentType
		{
			get { return headers[HttpRequestHeader.ContentType]; }
			set { headers[HttpRequestHeader.ContentType] = value; }
		}

		public override long ContentLength { get; set; }

		public override WebHeaderCollection Headers
		{
			get { return headers; }
			set { throw new NotSupportedException(); }
		}

		public override Stream GetRequestStream()
		{
			// Repeated calls share the same buffer, so what is written through each call adds to
			// one body.
			if (body == null)
				body = new MemoryStream();
			return new NonClosingStream(body);
		}

		public override WebResponse GetResponse()
		{
			byte[] content = body == null ? new byte[0] : body.ToArray();
			// For example, a ContentLength of 10 with 12 bytes written fails before any connection
			// is opened.
			if (ContentLength >= 0 && ContentLength != content.Length)
				throw new ProtocolViolationException("The request body length differs from ContentLength.");

			creator.Log(LogLevel.Info, "HTTP", "{0} {1}", Method, uri);
			try
			{
				using (Stream connection = HttpConnection.Open(creator, uri, Timeout))
				{
					byte[] head = Encoding.ASCII.GetBytes(BuildHead(content.Length));
					connection.Write(head, 0, head.Length);
					connection.Write(content, 0, content.Length);
					connection.Flush();
					HttpResponse response = HttpResponse.Read(connection, uri, Method);
					// "Connection: close": the server ends the connection after its answer; reading up to that
					// end lets the TLS close complete at once.
					connection.CopyTo(Stream.Null);
					creator.Log(LogLevel.Info, "HTTP", "Response: {0} {1}", (int)response.StatusCode, response.StatusDescription);
					// Statuses of 400 and above throw, and the response that was read is attached
					// to the exception.
					if ((int)response.StatusCode >= 400)
						throw new WebException(string.Format(CultureInfo.InvariantCulture, "The remote server returned an error: ({0}) {1}.", (int)response.StatusCode, response.StatusDescription), null, WebExceptionStatus.ProtocolError, response);
					return response;
				}
			}
			catch (WebException)
			{
				// WebExceptions pass on unchanged; otherwise the timeout filter below, which walks
				// inner exceptions, could wrap one again.
				throw;
			}
			catch (Exception error) when (IsTimeout(error))
			{
				creator.Log(LogLevel.Error, "HTTP", "Timeout: {0}", error.Message);
				throw new WebException("The operation has timed out.", error, WebExceptionStatus.Timeout, null);
			}
			catch (Exception error) when (error is IOException || error is SocketException || error is ObjectDisposedException || error is ProxySocketException || error is TlsException)
			{
				creator.Log(LogLevel.Error, "HTTP", "Error: {0}", error);
				throw new WebException(error.Message, error, WebExceptionStatus.ConnectFailure, null);
			}
		}

		private static bool IsTimeout(Exception error)
		{
			// Checks the exception and then each inner exception in turn, so a timed-out socket
			// error wrapped in another exception still counts as a timeout.
			for (; error != null; error = error.InnerException)
			{
				if (error is TimeoutException)
					return true;
				if (error is SocketException socketError && socketError.SocketErrorCode == SocketError.TimedOut)
					return true;
			}
			return false;
		}

		private string BuildHead(int contentLength)
		{
			var head = new StringBuilder();
			head.Append(Method).Append(' ').Append(uri.PathAndQuery).Append(" HTTP/1.1\r\n");
			// The port is written only when it is not the scheme's default; an https address on
			// port 8443 gives host:8443.
			head.Append("Host: ").Append(uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port).Append("\r\n");
			foreach (string name in headers.AllKeys)
				head.Append(name).Append(": ").Append(headers[name]).Append("\r\n");
			// Content-Length is sent whenever there is a body or the method is not exactly "GET",
			// so a POST with no body sends 0.
			if (contentLength > 0 || Method != "GET")
				head.Append("Content-Length: ").Append(contentLength.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
			// Asking the server to close after its answer is what lets GetResponse drain the
			// connection and lets HttpResponse read a body of unknown length to the end.
			head.Append("Connection: close\r\n\r\n");
			return head.ToString();
		}
	}
}
