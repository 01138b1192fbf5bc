using System;
using System.Net.Sockets;
using Rebex;

/// <summary>
/// Receives what a <see cref="SocketSession"/> produces: each accepted socket and each error.
/// </summary>
internal interface ISessionRunner
{
	void Start(Socket socket);

	void ReportError(LogLevel level, string description, Exception error);
}
