/*
 * Builds an IRemoteConnection from a remote endpoint and a cancellation token.
 */
using System.Net;
using System.Threading;

internal delegate IRemoteConnection ListenerFactory(EndPoint remoteEndPoint, CancellationToken ct);
