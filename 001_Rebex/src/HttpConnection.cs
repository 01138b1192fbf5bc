using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Rebex;
using Rebex.Net;

/// <summary>
/// Opens the connection of one HTTP request: a socket straight to the server or tunnelled through
/// the creator's HTTP CONNECT proxy, secured with the library's TLS for https://, as a buffered stream.
/// </summary>
internal static class HttpConnection
{
	public static Stream Open(HttpRequestCreator creator, Uri uri, int timeout)
	{
		ProxySocket socket = CreateSocket(creator.Proxy);
		socket.Timeout = timeout;
		ILogSink logSink = creator.LogWriter as ILogSink ?? NullLogWriter.Instance;
		try
		{
			if (uri.Scheme != Uri.UriSchemeHttps)
			{
				socket.Connect(uri.Host, uri.Port);
				return new BufferedStream(OverSocket(socket.Receive, socket.Send, socket.Close));
			}

			var tlsSocket = new TlsSocket();
			tlsSocket.Parameters.Version = creator.Settings.SslAllowedVersions;
			tlsSocket.Parameters.CommonName = uri.Host;
			tlsSocket.Parameters.CertificateVerifier = creator.CertificateVerifier;
			var context = new TlsTransportContext(new RebexSocketChannel(socket), socket, tlsSocket, TlsHandshakeChannel.Instance);
			var secure = new SecureSocket(context, logSink);
			secure.Timeout = timeout;
			secure.Connect(uri.Host, uri.Port);
			secure.Reconnect();
			return new BufferedStream(OverSocket(secure.Receive, secure.Send, secure.Close));
		}
		catch
		{
			socket.Close();
			throw;
		}
	}

	private static ProxySocket CreateSocket(Proxy proxy)
	{
		if (proxy.ProxyType != ProxyType.HttpConnect || string.IsNullOrEmpty(proxy.Host))
			return new ProxySocket();

		// The host may be given as a URL or as "host:port".
		string host = proxy.Host;
		int port = proxy.Port;
		Uri url;
		if (host.Contains("://") && Uri.TryCreate(host, UriKind.Absolute, out url))
		{
			host = url.Host;
			port = url.Port;
		}
		else if (host.IndexOf(':') > 0 && host.IndexOf(':') == host.LastIndexOf(':'))
		{
			int colon = host.IndexOf(':');
			port = int.Parse(host.Substring(colon + 1));
			host = host.Substring(0, colon);
		}

		// NTLM uses the current user's own credentials (SSPI), not these.
		var credentials = new NetworkCredential(proxy.UserName, proxy.Password);
		return new ProxySocket(new HttpProxyTransport(host, port, credentials, proxy.AuthenticationMethod));
	}

	private static Stream OverSocket(Func<byte[], int, int, SocketFlags, int> receive, Func<byte[], int, int, SocketFlags, int> send, Action close)
	{
		return new DelegateStream(new DelegateStream.StreamDelegates
		{
			CanRead2 = () => true,
			CanWrite2 = () => true,
			CanSeek2 = () => false,
			Read2 = (buffer, offset, count) => receive(buffer, offset, count, SocketFlags.None),
			Write2 = (buffer, offset, count) =>
			{
				while (count > 0)
				{
					int sent = send(buffer, offset, count, SocketFlags.None);
					offset += sent;
					count -= sent;
				}
			},
			Flush2 = () => { },
			Close = close,
		});
	}
}
