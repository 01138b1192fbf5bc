/*
 * Supplies an ISocket and reports whether the provider is open.
 */
using Rebex.Net;

internal interface ISocketProvider
{
	bool IsOpen();

	ISocket Socket { get; }
}
