/*
 * Subclasses implement Connect, Bind, Accept and Close for their way of reaching the peer, and the
 * base gives them two helpers. ResolveEndPoint turns a host name or address literal into an
 * IPEndPoint. ConnectSocket opens a TCP socket to that end point under Timeout and the optional
 * buffer sizes, then stores it as Connection through SetConnection. Timeout and the buffer sizes
 * take effect only if they are set before ConnectSocket runs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Rebex.Net;

/// <summary>
/// How a <see cref="ProxySocket"/> reaches its peer: connects (or binds and accepts) and keeps
/// the resulting TCP connection. The base resolves host names and opens the outgoing TCP
/// connection with the socket's timeout and buffer sizes.
/// </summary>
internal abstract class ProxyTransport
{
	private readonly object syncRoot = new object();

	private AcceptedConnection connection;

	/// <summary>
	/// Stays -1 until set; ConnectSocket treats any value of 0 or below as no limit.
	/// </summary>
	private int timeout = -1;

	public object SyncRoot
	{
		get { return syncRoot; }
	}

	/// <summary>Timeout of connect, send and receive in milliseconds; -1 or 0 means none.</summary>
	public int Timeout
	{
		get { return timeout; }
		set { timeout = value; }
	}

	public int? ReceiveBufferSize { get; set; }

	public int? SendBufferSize { get; set; }

	public AcceptedConnection Connection
	{
		get { return connection; }
	}

	public abstract EndPoint Connect(EndPoint endPoint);

	public abstract EndPoint Bind(ProxySocket controlSocket);

	public abstract EndPoint Accept();

	public abstract void Close();

	protected void SetConnection(AcceptedConnection value)
	{
		connection = value;
	}

	protected IPEndPoint ResolveEndPoint(string host, int port, ProxySocketExceptionStatus failureStatus)
	{
		IPAddress address;
		// An address literal skips the DNS lookup.
		if (IPAddress.TryParse(host, out address))
			return new IPEndPoint(address, port);

		IPAddress[] addresses;
		try
		{
			addresses = Dns.GetHostAddresses(host);
		}
		catch (SocketException ex)
		{
			throw new ProxySocketException(ex, failureStatus);
		}

		// IPv4 is preferred: the first IPv4 address ends the search, else the first IPv6 address
		// is kept, and other families are ignored. For [v6a, v4b, v6c] the result is v4b.
		IPAddress found = null;
		foreach (IPAddress candidate in addresses)
		{
			if (candidate.AddressFamily == AddressFamily.InterNetwork)
			{
				found = candidate;
				break;
			}
			if (found == null && candidate.AddressFamily == AddressFamily.InterNetworkV6)
				found = candidate;
		}

		if (found == null)
			throw new ProxySocketException(SocketErrorMessages.UnresolvedHostname, failureStatus);

		return new IPEndPoint(found, port);
	}

	protected void ConnectSocket(IPEndPoint endPoint)
	{
		Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		try
		{
			// Buffer sizes are applied only when they are set and system defaults are not
			// requested.
			if (!ArgumentValidation.UseSystemDefaults)
			{
				if (ReceiveBufferSize.HasValue)
					socket.ReceiveBufferSize = ReceiveBufferSize.Value;
				if (SendBufferSize.HasValue)
					socket.SendBufferSize = SendBufferSize.Value;
			}
			socket.NoDelay = true;

			int wait = timeout > 0 ? timeout : System.Threading.Timeout.Infinite;
			// The connect runs asynchronously so the wait can be bounded by Timeout; when the wait
			// expires, the socket is closed before the timeout error is thrown.
			IAsyncResult pending = socket.BeginConnect(endPoint, null, null);
			if (!pending.AsyncWaitHandle.WaitOne(wait))
			{
				socket.Close();
				throw new ProxySocketException(new SocketException((int)SocketError.TimedOut));
			}
			socket.EndConnect(pending);

			// A socket timeout of 0 means no limit, which matches the unbounded connect wait
			// above.
			socket.SendTimeout = timeout > 0 ? timeout : 0;
			socket.ReceiveTimeout = timeout > 0 ? timeout : 0;
		}
		catch (SocketException ex)
		{
			socket.Close();
			throw new ProxySocketException(ex);
		}

		// Only a fully connected socket is stored.
		SetConnection(new AcceptedConnection(socket));
	}
}
