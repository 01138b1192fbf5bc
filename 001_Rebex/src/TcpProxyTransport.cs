/*
 * Implements the direct TCP transport. Connect resolves a host name if needed and opens an
 * outgoing socket. Bind followed by Accept sets up a listener on the control socket's local
 * address and takes exactly one incoming connection. The listener socket is shared by Bind, Accept
 * and Close. Accept keeps it in the field while it waits, so that Close can take it out under
 * SyncRoot and close it, which ends the waiting Accept.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Rebex.Net;

class TcpProxyTransport : ProxyTransport
{
    /// <summary>
    /// Set by Bind and cleared when Accept ends or by Close; null means no listener is pending.
    /// </summary>
    private Socket listenerSocket;

    public override EndPoint Connect(EndPoint endPoint)
    {
        IPEndPoint ipEndPoint = endPoint as IPEndPoint;
        // An IPEndPoint is used as it is, a DnsEndPoint is resolved first, and any other endpoint
        // type is rejected.
        if (ipEndPoint == null)
        {
            var dnsEndPoint = endPoint as DnsEndPoint;
            if (dnsEndPoint == null)
            {
                throw new ProxySocketException("Unsupported endpoint.", ProxySocketExceptionStatus.UnclassifiableError);
            }

            ipEndPoint = ResolveEndPoint(dnsEndPoint.Host, dnsEndPoint.Port, ProxySocketExceptionStatus.NameResolutionFailure);
        }

        ConnectSocket(ipEndPoint);
        return Connection.RemoteEndPoint;
    }

    public override EndPoint Bind(ProxySocket controlSocket)
    {
        // The listener takes the control socket's address family and is bound to its local
        // address.
        var ipEndPoint = (IPEndPoint)controlSocket.LocalEndPoint;
        var listener = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        lock (SyncRoot)
        {
            listenerSocket = listener;
        }

        // Buffer sizes are applied only when system defaults are not requested, and then only the
        // sizes that have a value.
        if (!ArgumentValidation.UseSystemDefaults)
        {
            if (ReceiveBufferSize.HasValue)
            {
                listener.ReceiveBufferSize = ReceiveBufferSize.Value;
            }

            if (SendBufferSize.HasValue)
            {
                listener.SendBufferSize = SendBufferSize.Value;
            }
        }

        listener.SendTimeout = Timeout;
        listener.ReceiveTimeout = Timeout;
        listener.NoDelay = true;
        LocalBinder.BindSocket(listener, ipEndPoint.Address);
        // A backlog of 0 is enough, since Accept takes a single connection.
        listener.Listen(0);

        // Returns the listener's own bound endpoint, not the control socket's.
        ipEndPoint = (IPEndPoint)listener.LocalEndPoint;
        return ipEndPoint;
    }

    public override EndPoint Accept()
    {
        Socket listener;
        // An Accept after Close, or after an earlier Accept has ended, finds null and throws.
        lock (SyncRoot)
        {
            listener = listenerSocket;
        }

        if (listener == null)
        {
            throw new InvalidOperationException("Operation is not allowed in the current state.");
        }

        // Blocks until a peer connects. The listener is then closed, so no further connections are
        // accepted.
        Socket accepted;
        try
        {
            accepted = listener.Accept();
        }
        finally
        {
            lock (SyncRoot)
            {
                listenerSocket = null;
            }
            listener.Close();
        }

        AcceptedConnection connection = new AcceptedConnection(accepted);
        SetConnection(connection);
        return accepted.RemoteEndPoint;
    }

    public override void Close()
    {
        Socket listener;
        lock (SyncRoot)
        {
            listener = listenerSocket;
            listenerSocket = null;
        }

        if (listener != null)
        {
            listener.Close();
        }
    }
}
