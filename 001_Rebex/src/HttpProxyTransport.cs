/*
 * Connect turns the end point into a host:port target, connects to the proxy and sends CONNECT. It
 * reads the reply head byte by byte up to the empty line. With NTLM it sends an SSPI token first;
 * if the proxy answers with an NTLM challenge, it drains that reply's body and sends a second
 * CONNECT with the answer token. Otherwise it sends Basic credentials when a user name is set. A
 * malformed status line, any status outside 2xx, or a socket error closes the socket and throws.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rebex.Net;

/// <summary>
/// Reaches the peer through an HTTP proxy: connects to the proxy and asks it with
/// "CONNECT host:port" for a tunnel, sending the user name and password (Basic) when there are
/// any. Once the proxy answers 2xx, the connection carries the peer's data.
/// </summary>
internal class HttpProxyTransport : ProxyTransport
{
	/// <summary>
	/// Upper bound on the reply head, in characters; each received byte becomes one character, so
	/// this is also a byte count.
	/// </summary>
	private const int MaxResponseLength = 16384;

	private readonly string proxyHost;

	private readonly int proxyPort;

	private readonly NetworkCredential credentials;

	private readonly ProxyAuthentication authentication;

	public HttpProxyTransport(string proxyHost, int proxyPort, NetworkCredential credentials, ProxyAuthentication authentication)
	{
		this.authentication = authentication;
		if (proxyHost == null)
			throw new ArgumentNullException("proxyHost");

		this.proxyHost = proxyHost;
		this.proxyPort = proxyPort;
		this.credentials = credentials;
	}

	public override EndPoint Connect(EndPoint endPoint)
	{
		string target;
		IPEndPoint ipEndPoint = endPoint as IPEndPoint;
		if (ipEndPoint != null)
		{
			string address = ipEndPoint.Address.ToString();
			// Brackets keep the port separator unambiguous: ::1 with port 443 becomes [::1]:443.
			if (ipEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
				address = "[" + address + "]";
			target = address + ":" + ipEndPoint.Port.ToString(CultureInfo.InvariantCulture);
		}
		else
		{
			DnsEndPoint dnsEndPoint = endPoint as DnsEndPoint;
			if (dnsEndPoint == null)
				throw new ProxySocketException(SocketErrorMessages.UnsupportedEndpoint, ProxySocketExceptionStatus.UnclassifiableError);
			target = dnsEndPoint.Host + ":" + dnsEndPoint.Port.ToString(CultureInfo.InvariantCulture);
		}

		ConnectSocket(ResolveEndPoint(proxyHost, proxyPort, ProxySocketExceptionStatus.ProxyNameResolutionFailure));
		Socket socket = Connection.Socket;
		try
		{
			if (authentication == ProxyAuthentication.Ntlm)
			{
				// NTLM with the current user's credentials (SSPI): negotiate, then answer the challenge.
				using (var sspi = new SspiAuthentication("NTLM", proxyHost))
				{
					string head = SendConnect(socket, target, "NTLM " + Convert.ToBase64String(sspi.GetToken(null)));
					string challenge = GetHeader(head, "Proxy-Authenticate");
					// Without an NTLM challenge, the first reply goes to CheckResponse as it is,
					// so a proxy that accepts at once or refuses without a challenge is handled
					// there.
					if (challenge != null && challenge.StartsWith("NTLM ", StringComparison.OrdinalIgnoreCase))
					{
						// The challenge reply's body has to be drained first, so the next read
						// starts at the second reply's status line.
						SkipBody(socket, head);
						// Substring(5) drops the "NTLM " prefix; the rest is the base64 challenge
						// that the second GetToken call answers.
						head = SendConnect(socket, target, "NTLM " + Convert.ToBase64String(sspi.GetToken(Convert.FromBase64String(challenge.Substring(5).Trim()))));
					}
					CheckResponse(head);
				}
			}
			else
			{
				string authorization = null;
				// No header is sent without a user name, though the password may be empty. For
				// example, user a with password b gives "Basic YTpi".
				if (credentials != null && !string.IsNullOrEmpty(credentials.UserName))
					authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials.UserName + ":" + credentials.Password));
				CheckResponse(SendConnect(socket, target, authorization));
			}
		}
		catch (SocketException ex)
		{
			socket.Close();
			throw new ProxySocketException(ex);
		}
		catch
		{
			socket.Close();
			throw;
		}

		// The caller's end point is returned, not the proxy's, because the tunnel now leads to the
		// target.
		return endPoint;
	}

	public override EndPoint Bind(ProxySocket controlSocket)
	{
		throw new NotSupportedException(SocketErrorMessages.HttpProxyMethodNotSupported);
	}

	public override EndPoint Accept()
	{
		throw new NotSupportedException(SocketErrorMessages.HttpProxyMethodNotSupported);
	}

	public override void Close()
	{
	}

	/// <summary>
	/// Reads the proxy's answer up to the empty line, byte by byte, so nothing of the tunnel's own
	/// data is taken.
	/// </summary>
	private static string ReadResponseHead(Socket socket)
	{
		StringBuilder head = new StringBuilder();
		byte[] one = new byte[1];
		// Each byte is appended as the char of the same value, so bytes above 127 become U+0080 to
		// U+00FF characters. The parsing below relies only on ASCII.
		while (!EndsWithEmptyLine(head))
		{
			// The check runs before each read, so at most MaxResponseLength bytes are taken before
			// the reply counts as invalid.
			if (head.Length >= MaxResponseLength)
				throw new ProxySocketException(SocketErrorMessages.HttpInvalidResponse, ProxySocketExceptionStatus.ServerProtocolViolation);

			int received = socket.Receive(one, 0, 1, SocketFlags.None);
			// Zero bytes means the proxy closed the connection before the head was complete.
			if (received == 0)
				throw new ProxySocketException(new SocketException((int)SocketError.ConnectionAborted));

			head.Append((char)one[0]);
		}
		return head.ToString();
	}

	/// <summary>
	/// Sends "CONNECT target" (with the Proxy-Authorization value, if any) and returns the answer's head.
	/// </summary>
	private static string SendConnect(Socket socket, string target, string authorization)
	{
		StringBuilder request = new StringBuilder();
		request.Append("CONNECT ").Append(target).Append(" HTTP/1.1\r\n");
		// Host repeats the host:port target, as CONNECT requests name the target in that form.
		request.Append("Host: ").Append(target).Append("\r\n");
		if (authorization != null)
			request.Append("Proxy-Authorization: ").Append(authorization).Append("\r\n");
		request.Append("\r\n");

		byte[] data = Encoding.ASCII.GetBytes(request.ToString());
		int sent = socket.Send(data, 0, data.Length, SocketFlags.None);
		// Send may return fewer bytes than were asked for; a short send throws here and is not
		// retried.
		if (sent != data.Length)
			throw new ProxySocketException(SocketErrorMessages.IncompleteDataSent, ProxySocketExceptionStatus.SocketError);
		return ReadResponseHead(socket);
	}

	private static string GetHeader(string head, string name)
	{
		// Matches the name followed by a colon, ignoring case, and returns the trimmed value of
		// the first such line. The status line never matches, and null means no line has the
		// header.
		foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
				return line.Substring(name.Length + 1).Trim();
		return null;
	}

	/// <summary>
	/// Reads and drops the body of a refused CONNECT, so the connection can carry the next one.
	/// </summary>
	private static void SkipBody(Socket socket, string head)
	{
		int length;
		// A missing header, or a value with a sign, spaces or other characters that
		// NumberStyles.None rejects, means nothing is read.
		if (!int.TryParse(GetHeader(head, "Content-Length"), NumberStyles.None, CultureInfo.InvariantCulture, out length))
			return;
		// The buffer holds 1 to 4096 bytes: a length of 10000 gives 4096, while a length of 0
		// gives 1 and the loop never runs.
		byte[] buffer = new byte[Math.Min(Math.Max(length, 1), 4096)];
		while (length > 0)
		{
			// Never asks for more than remains, so no byte of the next reply is consumed.
			int received = socket.Receive(buffer, 0, Math.Min(length, buffer.Length), SocketFlags.None);
			if (received == 0)
				throw new ProxySocketException(new SocketException((int)SocketError.ConnectionAborted));
			length -= received;
		}
	}

	private static bool EndsWithEmptyLine(StringBuilder head)
	{
		int n = head.Length;
		// True only once the head ends in CRLF CRLF; text shorter than four characters never
		// qualifies.
		return n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n';
	}

	private static void CheckResponse(string head)
	{
		// status line: HTTP/1.x code reason
		int lineEnd = head.IndexOf("\r\n", StringComparison.Ordinal);
		// ReadResponseHead only returns text ending in CRLF CRLF, so IndexOf always finds a line
		// end here.
		string statusLine = head.Substring(0, lineEnd);
		// At most three parts, so the reason keeps its spaces: "HTTP/1.1 407 Proxy Authentication
		// Required" gives code 407 and reason "Proxy Authentication Required".
		string[] parts = statusLine.Split(new[] { ' ' }, 3);
		int code;
		if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal) ||
			!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out code))
		{
			throw new ProxySocketException(SocketErrorMessages.HttpInvalidResponse, ProxySocketExceptionStatus.ServerProtocolViolation);
		}

		// Integer division accepts 200 to 299: 204 / 100 is 2 and passes, while 407 / 100 is 4 and
		// throws.
		if (code / 100 != 2)
		{
			string reason = parts.Length > 2 ? parts[2] : string.Empty;
			throw new ProxySocketException(string.Format(CultureInfo.InvariantCulture, SocketErrorMessages.HttpProxyError, reason, code), ProxySocketExceptionStatus.ProtocolError);
		}
	}
}
