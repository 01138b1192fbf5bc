/*
 * Socket contract layered with TLS and built on Rebex types. It exposes the underlying .NET
 * Socket, both endpoints, the TLS session, cipher and compression, the local and peer certificate
 * chains, and settable parameters, debug level and log writer. Its operations mirror
 * System.Net.Sockets.Socket: connect, listen, accept, send and receive, each in blocking form and
 * as a Begin/End pair, plus an explicit handshake, renegotiation and reconnect. Disposal comes
 * from IDisposable, next to Shutdown and Close.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Rebex;
using Rebex.Net;
using Rebex.Security.Certificates;

internal interface ISecureSocket : IDisposable
{
	event EventHandler<TlsDebugEventArgs> DebugReceived;

	System.Net.Sockets.Socket UnderlyingSocket { get; }

	Int32 Timeout { get; set; }

	EndPoint RemoteEndPoint { get; }

	EndPoint LocalEndPoint { get; }

	Rebex.Net.SocketInformation Information { get; }

	bool Connected { get; }

	int Available { get; }

	string HostName { get; }

	TlsSession Session { get; }

	TlsCipher Cipher { get; }

	CertificateChain LocalCertificates { get; }

	CertificateChain PeerCertificates { get; }

	bool IsSecure { get; }

	TlsConnectionEnd ConnectionEnd { get; }

	TlsCompressionMethod Compression { get; }

	TlsParameters Parameters { get; set; }

	TlsDebugLevel DebugLevel { get; set; }

	ILogWriter LogWriter { get; set; }

	ISocketFactory Factory { get; }

	SocketState GetConnectionState();

	bool Poll(int microSeconds, SocketSelectMode mode);

	int Send(byte[] buffer);

	int Send(byte[] buffer, SocketFlags socketFlags);

	int Send(byte[] buffer, int size, SocketFlags socketFlags);

	int Send(byte[] buffer, int offset, int size);

	int Receive(byte[] buffer);

	int Receive(byte[] buffer, SocketFlags socketFlags);

	int Receive(byte[] buffer, int size, SocketFlags socketFlags);

	int Receive(byte[] buffer, int offset, int size);

	void Reconnect();

	void Handshake();

	void Renegotiate();

	void Connect(EndPoint remoteEP);

	void Connect(string serverName, int serverPort);

	/// <summary>
	/// Begin/End pairs follow the .NET asynchronous programming model: the IAsyncResult returned by
	/// either BeginConnect overload is what EndConnect takes to finish that call.
	/// </summary>
	IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state);

	IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state);

	void EndConnect(IAsyncResult asyncResult);

	/// <summary>
	/// Listening takes an existing control ISocket and yields an EndPoint; the accepted connection
	/// then arrives as an ISocket from Accept or EndAccept.
	/// </summary>
	IAsyncResult BeginListen(ISocket controlSocket, AsyncCallback callback, object state);

	EndPoint EndListen(IAsyncResult asyncResult);

	IAsyncResult BeginAccept(AsyncCallback callback, object state);

	ISocket EndAccept(IAsyncResult asyncResult);

	EndPoint Listen(ISocket controlSocket);

	ISocket Accept();

	int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags);

	IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, Object state);

	int EndSend(IAsyncResult asyncResult);

	int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags);

	IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, Object state);

	int EndReceive(IAsyncResult asyncResult);

	Object ResolveObject(Object value);

	void Shutdown(SocketShutdown how);

	void Close();
}
