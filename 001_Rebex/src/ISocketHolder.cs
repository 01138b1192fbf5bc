/*
 * Exposes a Rebex ISocket source and a .NET Socket source, each wrapped in Maybe.
 */
using Rebex.Net;

internal interface ISocketHolder
{
	Maybe<ISocket> SocketSource { get; }

	Maybe<System.Net.Sockets.Socket> NetSocketSource { get; }
}
