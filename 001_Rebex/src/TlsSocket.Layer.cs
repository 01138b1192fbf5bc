/*
 * Gives callers a blocking and Begin/End socket interface that runs either over the plain
 * connection or over a TLS channel. The `session` field decides the path: each I/O call uses
 * `Match` to take the secured branch when it holds a channel and the plain branch otherwise.
 * `Reconnect` must follow `Connect`. It sets `securedFlag`, builds a `TlsChannel`, stores it in
 * several typed fields, and then blocks while it writes the handshake settings. Once
 * `endOfStreamFlag` is set, by a zero-byte poll result or a closed-channel error,
 * `ReceiveInternal` returns 0. `Renegotiate` and `Close` clear `session`, and `Close` also
 * disposes the channel or closes the socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Rebex;
using Rebex.Net;
using Rebex.Security.Certificates;

/// <summary>
/// Only client-side securing is set up here: `Listen`, `Accept` and their async forms throw
/// `NotSupportedException`.
/// </summary>
internal class SecureSocket : ISecureSocket, IDisposable
{
	/// <summary>
	/// Used as the third `HandshakeTimeouts` argument both in `Reconnect` and in the `Timeout`
	/// setter (60000 ms, one minute).
	/// </summary>
	public const int DefaultTimeoutMs = 60000;

	private const string NotSupportedMessage = "This functionality is not supported by this socket type.";
	private const string RenegotiationNotSupportedMessage = "Renegotiation is not supported by the TLS 1.3 protocol.";

	/// <summary>
	/// Already-finished task with the value 1, used as the starting `pendingReceive`. The first
	/// `PollSession` pass therefore goes straight to counting data, and the nonzero value keeps it
	/// from being read as end of stream.
	/// </summary>
	private static readonly Task<int> CompletedReceive = TaskUtilities.FromResult(1);
	private readonly IConnectionFactory connectionFactory;
	private readonly Func<Maybe<ISocketExt>> socketExtProvider;
	private readonly ILogSink logSink;
	private readonly ChannelBase lowerLayer;
	/// <summary>
	/// Set by `Reconnect` and reset by `Renegotiate`, so securing twice in a row, or renegotiating
	/// before securing, throws.
	/// </summary>
	private readonly ErrorPropagation securedFlag;
	/// <summary>
	/// Once set, `PollSocket` reports ready and `ReceiveInternal` returns 0 without touching the
	/// channel.
	/// </summary>
	private readonly ErrorPropagation endOfStreamFlag;
	private readonly TlsSocket tlsSocket;
	/// <summary>
	/// True only when the context supplied no existing `TlsSocket`, so `Close` closes only a
	/// `TlsSocket` this object created.
	/// </summary>
	private readonly bool ownsTlsSocket;
	private readonly ISocket socket;

	private Maybe<IAsyncCounter> counter;
	/// <summary>
	/// Background partial receive started by `PollSession`; it is kept between `Poll` calls so one
	/// poll can pick up a receive started by the previous one.
	/// </summary>
	private Task<int> pendingReceive;
	private TlsParameters parameters;					// TLS parameters for currently used TLS context
	private Maybe<ICertificateReceiver> certificateReceiver;
	private Maybe<ICipherReceiver> cipherReceiver;
	private HandshakeTimeouts timeouts;
	private Maybe<ChannelBase2> session;
	/// <summary>
	/// `ResetSession` clears `session` but not this field, so `Close` can still dispose the channel
	/// after end of stream or `Renegotiate`.
	/// </summary>
	private Maybe<ChannelBase2> closableSession;
	private ServerName2 sniServerName;					// target description for SNI
	private TlsDebugLevel debugLevel;
	private ILogWriter logWriter;


	public SecureSocket(TlsTransportContext context, ILogSink logSink)
	{
		lowerLayer = context.LowerLayerChannel;
		socket = context.Socket;
		connectionFactory = context.EntryNodesFactory;
		timeouts = new HandshakeTimeouts(TimeSpan.MaxValue);
		counter = Maybe<IAsyncCounter>.None;
		certificateReceiver = Maybe<ICertificateReceiver>.None;
		cipherReceiver = Maybe<ICipherReceiver>.None;

		tlsSocket = context.OldTlsSocket ?? new TlsSocket();
		ownsTlsSocket = context.OldTlsSocket == null;
		// Goes through the `Parameters` setter, which stores a clone when the `TlsSocket`'s
		// parameters are already marked `RawIOCompleted`.
		Parameters = tlsSocket.Parameters;

		socketExtProvider = GetSocketExt;
		socketExtProvider = AsyncHelper.Cacheable(socketExtProvider);
		securedFlag = new ErrorPropagation();
		pendingReceive = CompletedReceive;
		this.logSink = logSink;
		endOfStreamFlag = new ErrorPropagation();
	}


	public event EventHandler<TlsDebugEventArgs> DebugReceived;




	#region Polling methods

	public bool Poll(int microSeconds, SocketSelectMode mode)
	{
		// With a session the select mode is ignored and only readability of the TLS stream is
		// tested.
		return session.Match(current => PollSession(current, microSeconds), () => PollSocket(microSeconds, mode));
	}

	/// <summary>
	/// Busy-waits with `Thread.Sleep(0)` until the pending receive finishes or the time runs out. A
	/// finished receive leads to true when decrypted data is available. A zero result marks end of
	/// stream and drops the session, and that also returns true, as a socket does at EOF. Otherwise
	/// a new partial receive is started and the loop repeats while time remains.
	/// </summary>
	private bool PollSession(ChannelBase2 current, int microSeconds)
	{
		int start = Environment.TickCount;
		while (true)
		{
			if (!pendingReceive.IsCompleted)
			{
				Thread.Sleep(0);
				if (!pendingReceive.IsCompleted)
				{
					if (IsWithinTimeout(microSeconds, start))
						continue;

					return false;
				}
			}

			int received = pendingReceive.Result;
			if (AvailableInternal() > 0)
				return true;

			if (received == 0)
			{
				endOfStreamFlag.TrySet();
				ResetSession();
				return true;
			}

			// The count this receive returns is only inspected on the next pass; readiness itself
			// is judged by `AvailableInternal`.
			pendingReceive = ((IStreamSender)current).ReceiveAsync(WriteMode.Partial, HandshakeTimeouts.Default.PollInterval);
			if (!IsWithinTimeout(microSeconds, start))
				return false;
		}
	}

	private bool PollSocket(int microSeconds, SocketSelectMode mode)
	{
		// After end of stream, ready is reported for any mode so the caller's next `Receive`
		// returns 0.
		if (endOfStreamFlag.IsSet)
			return true;

		return socket.Poll(microSeconds, mode);
	}

	/// <summary>
	/// Int subtraction of tick counts stays correct across `TickCount` wraparound, and the `1000L`
	/// factor keeps the product in long. For example, 300 ms elapsed gives 300000 &lt; 500000, true
	/// for a 0.5 s poll. A zero or negative limit always counts as expired.
	/// </summary>
	private static bool IsWithinTimeout(int microseconds, int startTicks)
	{
		int now = Environment.TickCount;
		return (now - startTicks) * 1000L < microseconds;
	}
	#endregion




	#region Send


	// Sends data to the regular, connected, synchronous socket.
	// Blocks until all data is sent or timeout is reached.

	public int Send(byte[] buffer)
	{
		return Send(buffer, 0, buffer.Length, SocketFlags.None);
	}

	public int Send(byte[] buffer, SocketFlags socketFlags)
	{
		return Send(buffer, 0, buffer.Length, socketFlags);
	}

	public int Send(byte[] buffer, int size, SocketFlags socketFlags)
	{
		return Send(buffer, 0, size, socketFlags);
	}

	public int Send(byte[] buffer, int offset, int size)
	{
		return Send(buffer, offset, size, SocketFlags.None);
	}

	/// <summary>
	/// `socketFlags` is not used. The secured path relies on the channel, while the plain path
	/// wraps the `lowerLayer` write in the `Timeout` value. Either way the call blocks until the
	/// write task ends and rethrows its first error.
	/// </summary>
	public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
	{
		ArgumentValidation.CheckRange(buffer, offset, size);
		ByteSegment<byte> segment = ArrayExtensions.SliceRange(buffer, offset, size);

		Task<int> send = session.Match(current => current.WriteSegmentAsync((ArraySegment<byte>)segment),	// secured connection
			() => TaskExtensions2.Timeout(lowerLayer.WriteSegmentAsync((ArraySegment<byte>)segment), Timeout));	// plain connection

		TaskExtensions2.WaitAndThrowFirst(send);

		return send.Result;
	}


	#endregion




	#region Receive


	// Receives data from the regular, connected, synchronous socket.
	// Blocks until some data is received or timeout is reached.
	public int Receive(byte[] buffer)
	{
		return Receive(buffer, 0, buffer.Length, SocketFlags.None);
	}

	public int Receive(byte[] buffer, SocketFlags socketFlags)
	{
		return Receive(buffer, 0, buffer.Length, socketFlags);
	}

	public int Receive(byte[] buffer, int size, SocketFlags socketFlags)
	{
		return Receive(buffer, 0, size, socketFlags);
	}

	public int Receive(byte[] buffer, int offset, int size)
	{
		return Receive(buffer, offset, size, SocketFlags.None);
	}

	/// <summary>
	/// `socketFlags` is ignored; all overloads end in `ReceiveInternal`.
	/// </summary>
	public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
	{
		return ReceiveInternal(buffer, offset, size);
	}

	#endregion




	#region Various functions



	#region Start/end of TLS context

	public void Reconnect()
	{
		if (!securedFlag.TrySet())
			throw new InvalidOperationException("Socket is already secured.");

		// The handshake runs on a `CloneInUse` copy, so the `parameters` field refers to that copy
		// from here on.
		parameters = parameters.CloneInUse();

		// create new context and try establishing TLS communication
		HandshakeTimeouts handshakeTimeouts = new HandshakeTimeouts(Timeout, Timeout, DefaultTimeoutMs);
		HandshakeSettings2 handshakeSettings = new HandshakeSettings2(VerificationMode.Client, handshakeTimeouts, TlsParameterExtensions.GetProtocolVersions(parameters));
		TlsChannel channel = new TlsChannel(lowerLayer, connectionFactory, logSink, handshakeSettings);

		// The same channel serves as counter, certificate source, cipher source and session. If
		// the handshake write below throws, these stay assigned and `securedFlag` stays set, so
		// `Close` still disposes the channel.
		counter = channel;
		certificateReceiver = channel;
		cipherReceiver = channel;

		Maybe<ChannelBase2> current = channel;
		closableSession = current;
		session = current;

		HandshakeSettings settings = CreateHandshakeSettings();
		TaskExtensions2.WaitAndThrowFirst(channel.WriteAsync(settings));

		LogHelper.Write(logSink, LogLevel.Info, "TLS", "Connection secured using cipher: {0}.", new object[] { Cipher });
	}


	public void Handshake()
	{
		// Always throws, whatever the socket's state.
		throw new InvalidOperationException(RenegotiationNotSupportedMessage);
	}


	/// <summary>
	/// Drops the session before disposing the old channel, so later I/O takes the plain path and
	/// `IsSecure` reads false.
	/// </summary>
	public void Renegotiate()
	{
		if (!securedFlag.TryReset())
			throw new InvalidOperationException("Socket has not been secured yet.");

		Maybe<ChannelBase2> previous = session;
		ResetSession();

		previous.Switch(current => current.Dispose(), () => { });
	}

	#endregion



	#region Connect

	public void Connect(EndPoint remoteEP)
	{
		// For an `IPEndPoint`, SNI gets the address text; the string overload below uses the host
		// name as given.
		SetServerNameFrom(remoteEP);
		socket.Connect(remoteEP);
	}

	public void Connect(string serverName, int serverPort)
	{
		sniServerName = new ServerName2(serverName);
		socket.Connect(serverName, serverPort);
	}

	#endregion




	#region IOControl

	public object ResolveObject(object value)
	{
		return null;
	}

	#endregion





	#region Shutdown

	// Disables communication on a socket.
	public void Shutdown(SocketShutdown how)
	{
		// `how` only matters on a plain connection; with a session the TLS channel is closed and
		// the call waits for that to finish.
		session.Switch(current => TaskExtensions2.WaitAndThrowFirst(current.CloseAsync()), () => socket.Shutdown(how));
	}


	/// <summary>
	/// `ResetSession` runs first so `IsSecure` is false afterwards. If a channel was ever created
	/// it is disposed instead of calling `socket.Close` directly.
	/// </summary>
	public void Close()
	{
		ResetSession();
		closableSession.Switch(current => current.Dispose(), () => socket.Close());
		if (ownsTlsSocket)
			tlsSocket.Close();
	}

	#endregion



	#region IDisposable Members

	public void Dispose()
	{
		Close();
	}

	#endregion





	public EndPoint Listen(ISocket controlSocket)
	{
		throw new NotSupportedException(NotSupportedMessage);
	}

	public ISocket Accept()
	{
		throw new NotSupportedException(NotSupportedMessage);
	}
	#endregion




	#region Inherited properties


	public Socket UnderlyingSocket
	{
		get
		{
			ProxySocket proxy = socket as ProxySocket;
			// Null unless the wrapped socket is a `ProxySocket`.
			return proxy == null ? null : proxy.Socket;
		}
	}



	public int Timeout
	{
		// `int.MaxValue` is reported as -1, meaning infinite.
		get { return timeouts.Timeout == int.MaxValue ? -1 : timeouts.Timeout; }
		// -1 and 0 mean infinite (`int.MaxValue`), and values from 1 to 999 are raised to 1000, so
		// 250 becomes 1000 and 5000 stays 5000. The result goes both to the handshake timeouts and
		// to the wrapped socket.
		set
		{
			if (value < -1)
			{
				throw ArgumentErrors.ArgumentOutOfRange("value", value, "Timeout is out of range of valid values.");
			}

			int timeout;
			if (value < 1) // negative values are checked above
			{
				timeout = int.MaxValue;
			}
			else if (value < 1000)
			{
				timeout = 1000;
			}
			else
			{
				timeout = value;
			}

			timeouts = new HandshakeTimeouts(timeout, timeout, DefaultTimeoutMs);
			socket.Timeout = timeout;
		}
	}



	public EndPoint RemoteEndPoint
	{
		get { return socket.RemoteEndPoint; }
	}



	public EndPoint LocalEndPoint
	{
		get { return socket.LocalEndPoint; }
	}



	public Rebex.Net.SocketInformation Information
	{
		get { return new Rebex.Net.SocketInformation(socket); }
	}



	public bool Connected
	{
		get { return socket.Connected; }
	}


	// TLS-specific property
	public TlsSession Session
	{
		get
		{
			// Null without a session; otherwise built from the channel's first resumable session
			// record.
			return session.Match<TlsSession>(GetNegotiatedSession, () => null);
		}
	}



	// TLS-specific property
	public TlsCipher Cipher
	{
		get
		{
			// Blocks on the cipher task and returns `None` when there is no channel or nothing was
			// negotiated.
			return cipherReceiver.Match(receiver => receiver.GetNegotiatedCipherAsync().Result.ValueOr(TlsCipher.None),
			() => TlsCipher.None);
		}
	}



	// TLS-specific property
	public CertificateChain LocalCertificates
	{
		get
		{
			// On a non-server end the chain comes from the channel; a server returns the
			// certificate configured in the parameters.
			if (Parameters.Entity != TlsConnectionEnd.Server)
			{
				return certificateReceiver.Match<CertificateChain>(receiver => receiver.GetCertificateChainAsync().Result.GetValueOrDefault(), () => null);
			}

			return Parameters.Certificate;
		}
	}



	// TLS-specific property
	public CertificateChain PeerCertificates
	{
		get
		{
			// Only a client end asks the channel for a chain; other ends get null.
			if (Parameters.Entity == TlsConnectionEnd.Client)
			{
				return certificateReceiver.Match<CertificateChain>(receiver => receiver.GetCertificateChainAsync().Result.GetValueOrDefault(), () => null);
			}

			return null;
		}
	}



	// TLS-specific property
	public bool IsSecure
	{
		// Tracks `session`, not `securedFlag`, so it turns false after end of stream even though
		// the flag stays set.
		get { return session.HasValue; }
	}



	// TLS-specific property
	public TlsConnectionEnd ConnectionEnd
	{
		get { return Parameters.Entity; }
	}



	// TLS-specific property
	public TlsCompressionMethod Compression
	{
		get { return TlsCompressionMethod.None; }
	}




	// TLS parameters that will be used for subsequent handshakes.
	public TlsParameters Parameters
	{
		get { return parameters; }
		// Throws while the current parameters are marked `RawIOCompleted`. Null is replaced by
		// defaults, and an incoming object already marked that way is cloned before it is stored.
		set
		{
			if (parameters != null && parameters.RawIOCompleted)
			{
				throw new InvalidOperationException("Cannot change parameters that are being used for a socket at the moment.");
			}

			if (value == null)
			{
				value = new TlsParameters();
			}

			parameters = value.RawIOCompleted ? value.Clone() : value;
		}
	}



	// TLS-specific property
	public TlsDebugLevel DebugLevel
	{
		get { return debugLevel; }
		set { debugLevel = value; }
	}



	// TLS-specific property
	public ILogWriter LogWriter
	{
		get { return logWriter; }
		set { logWriter = value; }
	}



	public ISocketFactory Factory
	{
		get { throw new NotSupportedException(NotSupportedMessage); }
	}




	public int Available
	{
		// With a session this may block until the handshake completes.
		get { return AvailableInternal(); }
	}



	public string HostName
	{
		get { return null; }
	}


	#endregion



	#region Internal Methods & Properties

	public int ReceiveRaw(byte[] buffer, int offset, int size, bool ignoreRenegotiation)
	{
		// `ignoreRenegotiation` has no effect; this is the same read as `Receive`.
		return ReceiveInternal(buffer, offset, size);
	}




	public bool PollRead(int microSeconds)
	{
		return Poll(microSeconds, SocketSelectMode.SelectRead);
	}



	/// <summary>
	/// The end-of-stream check comes before any I/O. The plain branch calls the blocking
	/// `socket.Receive` inside `Match` and wraps the count in a completed task, so only the secured
	/// branch actually waits below.
	/// </summary>
	private int ReceiveInternal(byte[] buffer, int offset, int size)
	{
		ArgumentValidation.CheckRange(buffer, offset, size);
		ByteSegment<byte> segment = ArrayExtensions.SliceRange(buffer, offset, size);

		if (endOfStreamFlag.IsSet)
			return 0;

		Task<int> receive = session.Match(current => current.ReadSomeAsync((ArraySegment<byte>)segment), //secured connection
			() => TaskExtensions2.FromResult(socket.Receive(buffer, offset, size, SocketFlags.None))); //plain connection

		try
		{
			TaskExtensions2.WaitAndThrowFirst(receive);
		}
		catch (TlsException error) when (error.InnerException is ChannelClosedException)
		{
			// the peer has closed the connection (close_notify): the end of the stream
			endOfStreamFlag.TrySet();
			return 0;
		}

		return receive.Result;
	}



	private void SetServerNameFrom(EndPoint endpoint)
	{
		IPEndPoint ep = endpoint as IPEndPoint;
		// Endpoints other than `IPEndPoint`, or ones without an address, leave the default
		// `ServerName2`.
		sniServerName = (ep != null && ep.Address != null) ? new ServerName2(ep.Address.ToString()) : default(ServerName2);
	}



	private HandshakeSettings CreateHandshakeSettings()
	{
		CipherSuite2[] cipherSuites = TlsParameterExtensions.GetCipherSuites(parameters);
		NamedGroup[] groups = TlsParameterExtensions.GetNamedGroups(parameters);
		SignatureScheme[] schemes = TlsParameterExtensions.GetSignatureAlgorithms(parameters);
		ProtocolVersion[] versions = TlsParameterExtensions.GetProtocolVersions(parameters);

		// A PSK ticket stored in the parameters' session becomes a one-element `KeyShares` list
		// for resumption; without one the list is empty.
		ByteSegment<ResumableSession> sessions = parameters.Session != null && parameters.Session.HasPskTicket
			? (ByteSegment<ResumableSession>)new[] { parameters.Session.PskSessionTicket.Value }
			: ByteSegment<ResumableSession>.Empty;

		HandshakeSettings settings = new HandshakeSettings((ByteSegment<CipherSuite2>)cipherSuites, (ByteSegment<NamedGroup>)groups, (ByteSegment<SignatureScheme>)schemes);
		settings.SupportedVersions = (ByteSegment<ProtocolVersion>)versions;
		// A non-empty `CommonName` in the parameters overrides the name taken from `Connect`.
		settings.ServerName = string.IsNullOrEmpty(parameters.CommonName) ? sniServerName : new ServerName2(parameters.CommonName);
		settings.Certificates = new TlsCertificateHandler2(tlsSocket, parameters);
		settings.Parameters = parameters;
		settings.EnableSessionTickets = true;
		settings.KeyShares = sessions;
		return settings;
	}




	/// <summary>
	/// Clears only `session` and `counter`; the certificate and cipher receivers keep pointing at
	/// the last channel, so `Cipher` and the certificates stay readable.
	/// </summary>
	private void ResetSession()
	{
		session = Maybe<ChannelBase2>.None;
		counter = Maybe<IAsyncCounter>.None;
	}



	// conversion Task => IAsyncResult
	private static IAsyncResult ToAsyncResult(AsyncCallback callback, object state, Task task)
	{
		// A non-null `state` needs `TaskAsyncResult` to carry it; without state the task itself
		// serves as the `IAsyncResult`. The callback gets the same object that the `End` methods
		// unwrap.
		IAsyncResult result = state != null ? new TaskAsyncResult(task, state) : (IAsyncResult)task;

		if (callback != null)
			task.ContinueWith(completed => callback(result));

		return result;
	}



	private static int CountNullChannel()
	{
		// Fallback count used when a session exists but `counter` is empty.
		return NullChannel.Instance.CountAsync().Result;
	}

	private int AvailableInSession(ChannelBase2 current)
	{
		// Any handshake failure surfaces here, before any count is read.
		WaitForHandshake(current);

		return counter.Match(available => available.CountAsync().Result, CountNullChannel);
	}




	private static void WaitForHandshake(ChannelBase2 current)
	{
		TaskExtensions2.WaitAndThrowFirst(current.HandshakeCompletion);
	}



	// no handling of negotiation, works equally for plain and secured socket
	private T WithSocketExt<T>(Func<ISocketExt, T> action)
	{
		// Throws `NotSupportedException` when the wrapped socket does not implement `ISocketExt`.
		return socketExtProvider().Match(action, ThrowNotSupported<T>);
	}



	private int AvailableInternal()
	{
		return session.Match(AvailableInSession, AvailableOnSocket);
	}

	private int AvailableOnSocket()
	{
		return WithSocketExt(socketExt => socketExt.Available);
	}
	#endregion




	#region IAsyncSocket Members

	#region GetConnectionState

	public SocketState GetConnectionState()
	{
		SocketState state = SocketStateProvider.GetState(socket);

		// Data still waiting to be read keeps the state `Connected` even if the underlying socket
		// reports otherwise; this check may block on a handshake.
		if (state == SocketState.Connected || HasData())
		{
			return SocketState.Connected;
		}

		return SocketState.NotConnected;
	}


	private bool HasData()
	{
		// determine if any data can be read
		return AvailableInternal() > 0;
	}

	#endregion



	#region Asynchronnous Connect

	public IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
	{
		// SNI is set before connecting, as in the blocking `Connect`.
		SetServerNameFrom(remoteEP);
		return this.WithSocketExt(socketExt => socketExt.BeginConnect(remoteEP, callback, state));
	}

	public IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state)
	{
		sniServerName = new ServerName2(serverName);
		return this.WithSocketExt(socketExt => socketExt.BeginConnect(serverName, serverPort, callback, state));
	}

	public void EndConnect(IAsyncResult asyncResult)
	{
		// `ToFunc` turns the void call into a `Func` so it fits `WithSocketExt`.
		this.WithSocketExt(AsyncHelper.ToFunc<ISocketExt>(socketExt => socketExt.EndConnect(asyncResult)));
	}

	#endregion





	#region Asynchronnous Listen

	public IAsyncResult BeginListen(ISocket controlSocket, AsyncCallback callback, object state)
	{
		throw new NotSupportedException(NotSupportedMessage);
	}

	public EndPoint EndListen(IAsyncResult asyncResult)
	{
		throw new NotSupportedException(NotSupportedMessage);
	}
	#endregion



	#region Asynchronnous Accept

	public IAsyncResult BeginAccept(AsyncCallback callback, object state)
	{
		throw new NotSupportedException(NotSupportedMessage);
	}

	public ISocket EndAccept(IAsyncResult asyncResult)
	{
		throw new NotSupportedException(NotSupportedMessage);
	}
	#endregion




	#region Asynchronnous Send

	/// <summary>
	/// Same two paths as `Send`, but it returns at once; `EndSend` does the waiting.
	/// </summary>
	public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
	{
		ArgumentValidation.CheckRange(buffer, offset, size);
		ByteSegment<byte> segment = ArrayExtensions.SliceRange(buffer, offset, size);

		Task<int> send = session.Match(current => current.WriteSegmentAsync((ArraySegment<byte>)segment),	// secured connection
		() => TaskExtensions2.Timeout(lowerLayer.WriteSegmentAsync((ArraySegment<byte>)segment), Timeout));		// plain connection

		return ToAsyncResult(callback, state, send);
	}

	public int EndSend(IAsyncResult asyncResult)
	{
		return EndOperation<int>(asyncResult);
	}
	#endregion




	#region Asynchronnous Receive

	public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
	{
		ArgumentValidation.CheckRange(buffer, offset, size);
		ByteSegment<byte> segment = ArrayExtensions.SliceRange(buffer, offset, size);

		// Unlike `ReceiveInternal`, the plain path reads `lowerLayer` with the `Timeout` wrapper,
		// and `endOfStreamFlag` is not consulted.
		Task<int> receive = session.Match(current => current.ReadSomeAsync((ArraySegment<byte>)segment),	// secured connection
		() => TaskExtensions2.Timeout(lowerLayer.ReadSomeAsync((ArraySegment<byte>)segment), Timeout));		// plain connection

		return ToAsyncResult(callback, state, receive);
	}

	public int EndReceive(IAsyncResult asyncResult)
	{
		return EndOperation<int>(asyncResult);
	}

	#endregion

	#endregion





	private Maybe<ISocketExt> GetSocketExt()
	{
		ISocketExt ext = socket as ISocketExt;
		return ext != null ? MaybeFactory.Some(ext) : MaybeFactory.None<ISocketExt>();
	}




	#region IAsyncResult stuff

	// Gets parameters from current session (if any); returns null if there is no TLS session.
	private static TlsSession GetNegotiatedSession(ChannelBase2 current)
	{
		// Blocks until the channel's session records are available.
		ResumableSession first = current.ReceiveRecords().Result.FirstOrDefault();

		return first != null
			? new TlsSession(first)
			: null;
	}

	#endregion




	/// <summary>
	/// Accepts either a `TaskAsyncResult` or a bare `Task&lt;T&gt;` as produced by `ToAsyncResult`;
	/// any other `IAsyncResult` fails the cast. It waits, rethrows the first task error and returns
	/// the result.
	/// </summary>
	private static T EndOperation<T>(IAsyncResult asyncResult)
	{
		if (asyncResult == null)
			throw new ArgumentNullException("asyncResult");

		TaskAsyncResult wrapped = asyncResult as TaskAsyncResult;
		Task<T> task = wrapped != null ? (Task<T>)wrapped.Task : (Task<T>)asyncResult;
		TaskExtensions2.WaitAndThrowFirst(task);

		return task.Result;
	}



	/// <summary>
	/// Generic so it can stand in as the `Func&lt;T&gt;` fallback of `Match`.
	/// </summary>
	private static T ThrowNotSupported<T>()
	{
		throw new NotSupportedException(NotSupportedMessage);
	}


}
