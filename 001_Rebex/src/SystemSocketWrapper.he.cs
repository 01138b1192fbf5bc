/*
 * Wraps a System.Net.Sockets.Socket so it sends synchronously and receives in the background,
 * delivering each receive result to a callback instead of throwing. BeginReceive stores the
 * callback and starts the socket's asynchronous receive; RunReceiveEnd finishes it and
 * OnReceiveComplete hands the result over. Only one receive may be pending at a time, which the
 * receiving flag tracks. Every failure is turned into a SocketException and passed to the callback
 * with zero bytes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Socket wrapper.
/// </summary>
internal class SocketTransport
{
	/// <summary>
	/// Wrapped socket.
	/// </summary>
	private readonly Socket innerSocket;

	/// <summary>
	/// Receiving status.
	/// </summary>
	private bool receiving;

	/// <summary>
	/// Async continuation.
	/// </summary>
	private Action<SocketException, int> receiveCallback;

	#region Properties

	/// <summary>
	/// Local side endpoint.
	/// </summary>
	public System.Net.EndPoint LocalEndPoint { get { return innerSocket.LocalEndPoint; } }

	/// <summary>
	/// Remote side endpoint.
	/// </summary>
	public System.Net.EndPoint RemoteEndPoint { get { return innerSocket.RemoteEndPoint; } }

	#endregion Properties

	/// <summary>
	/// Initializes a new instance of the <see cref="SocketTransport"/> class.
	/// </summary>
	/// <param name="socket">The socket.</param>
	public SocketTransport(Socket socket)
	{
		innerSocket = socket;
	}

	/// <summary>
	/// Sends data.
	/// </summary>
	/// <param name="buffer">Data buffer.</param>
	/// <param name="index">Starting position in the buffer.</param>
	/// <param name="count">Number of bytes to send.</param>
	public void Send(byte[] buffer, int index, int count)
	{
		innerSocket.Send(buffer, index, count, System.Net.Sockets.SocketFlags.None);
	}

	private void OnReceiveComplete(SocketException error, int bytesReceived)
	{
		// Atomically takes the stored callback and clears the slot, retrying if the field changed
		// in between, so the field is null again before the callback runs.
		var sc = receiveCallback;
		while (Interlocked.CompareExchange(ref receiveCallback, null, sc) != sc)
			sc = receiveCallback;
		// Cleared before the callback is invoked, so the callback can start the next receive
		// without hitting the pending check.
		receiving = false;
		sc(error, bytesReceived);
	}

	private void RunReceiveEnd(IAsyncResult ar)
	{
		int bytesReceived;
		SocketException error;
		try
		{
			bytesReceived = innerSocket.EndReceive(ar);
			error = null;
		}
		catch (ObjectDisposedException)
		{
			// A disposed socket is reported as a Shutdown error rather than thrown.
			bytesReceived = 0;
			error = new SocketException((int)SocketError.Shutdown);
		}
		catch (SocketException ex)
		{
			bytesReceived = 0;
			error = ex;
		}
		catch (Exception)
		{
			bytesReceived = 0;
			error = new SocketException((int)SocketError.SocketError);
		}

		OnReceiveComplete(error, bytesReceived);
	}

	public void BeginReceive(byte[] buffer, int index, int count, Action<SocketException, int> onComplete)
	{
		SocketException error;
		lock (innerSocket)
		{
			if (receiving)
				throw new InvalidOperationException("Receive operation is already pending.");
			receiving = true;
			receiveCallback = onComplete;

			try
			{
				innerSocket.BeginReceive(
					buffer,
					index,
					count,
					System.Net.Sockets.SocketFlags.None,
					RunReceiveEnd,
					null);
				error = null;
			}
			catch (ObjectDisposedException)
			{
				error = new SocketException((int)SocketError.Shutdown);
			}
			catch (SocketException ex)
			{
				error = ex;
			}
			catch (Exception)
			{
				error = new SocketException((int)SocketError.SocketError);
			}
		}
		// Reported after the lock is released, so the callback never runs while holding it and can
		// call BeginReceive again.
		if (error != null)
			OnReceiveComplete(error, 0);
	}

	/// <summary>
	/// Shuts down socket operations.
	/// </summary>
	/// <param name="how">Operations to shutdown.</param>
	public void Shutdown(SocketShutdown how)
	{
		innerSocket.Shutdown(how);
	}

	/// <summary>
	/// Closes the socket.
	/// </summary>
	public void Close()
	{
		innerSocket.Close();
	}
}
