using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rebex;

/// <summary>
/// Listens on a local endpoint and hands every accepted socket to its <see cref="ISessionRunner"/>.
/// StartConnect binds and starts accepting, Release stops accepting (a later StartConnect listens
/// again), Dispose ends the session.
/// </summary>
internal sealed class SocketSession : IDisposable
{
	private readonly object syncRoot = new object();

	private readonly EndPoint endPoint;

	private readonly ILogSink log;

	private readonly ISessionRunner runner;

	private Socket listener;

	private EndPoint channelPeer;

	private bool disposed;

	public SocketSession(EndPoint endPoint, ILogSink log, ISessionRunner runner)
	{
		if (endPoint == null)
			throw new ArgumentNullException("endPoint");
		if (runner == null)
			throw new ArgumentNullException("runner");

		this.endPoint = endPoint;
		this.log = log;
		this.runner = runner;
	}

	public bool IsStarted
	{
		get
		{
			lock (syncRoot)
				return listener != null;
		}
	}

	/// <summary>The endpoint the session listens on (with the port the system picked).</summary>
	public EndPoint ChannelPeer
	{
		get
		{
			lock (syncRoot)
				return channelPeer;
		}
	}

	public void StartConnect()
	{
		Socket socket;
		lock (syncRoot)
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name);
			if (listener != null)
				throw new InvalidOperationException(SocketErrorMessages.SocketAlreadyConnected);

			socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				socket.Bind(endPoint);
				socket.Listen(int.MaxValue);
			}
			catch
			{
				socket.Close();
				throw;
			}
			listener = socket;
			channelPeer = socket.LocalEndPoint;
		}

		LogHelper.Write(log, LogLevel.Debug, "Socket", "Listening on {0}.", channelPeer);
		BeginAccept(socket);
	}

	public void Release()
	{
		Socket socket;
		lock (syncRoot)
		{
			socket = listener;
			listener = null;
		}

		if (socket != null)
		{
			socket.Close();
			LogHelper.Write(log, LogLevel.Debug, "Socket", "Stopped listening on {0}.", channelPeer);
		}
	}

	public void Dispose()
	{
		lock (syncRoot)
			disposed = true;
		Release();
	}

	private void BeginAccept(Socket socket)
	{
		try
		{
			socket.BeginAccept(OnAccepted, socket);
		}
		catch (ObjectDisposedException)
		{
			// released
		}
		catch (SocketException ex)
		{
			ReportAcceptError(socket, ex);
		}
	}

	private void OnAccepted(IAsyncResult result)
	{
		Socket socket = (Socket)result.AsyncState;
		Socket accepted;
		try
		{
			accepted = socket.EndAccept(result);
		}
		catch (ObjectDisposedException)
		{
			return;
		}
		catch (SocketException ex)
		{
			ReportAcceptError(socket, ex);
			return;
		}

		runner.Start(accepted);
		BeginAccept(socket);
	}

	private void ReportAcceptError(Socket socket, SocketException error)
	{
		lock (syncRoot)
		{
			// an error of a listener that was released is the release itself
			if (listener != socket)
				return;
		}
		runner.ReportError(LogLevel.Error, "Error while accepting a connection.", error);
	}
}
