/// <summary>
/// Collects the fixed English message texts used when reporting socket, SOCKS proxy and HTTP proxy
/// failures, so every place that raises one shares the same wording. The constants fall into
/// groups: socket state and protocol checks, SOCKS4 and SOCKS5 negotiation and reply errors, HTTP
/// proxy errors, and send and timeout problems. The class holds only these constants, keeps no
/// state, and nothing here creates an instance. Two of the texts are composite format strings, so
/// they must go through string.Format or a similar call with enough arguments; with too few,
/// string.Format throws a FormatException.
/// </summary>
internal class SocketErrorMessages
{
    public const string ControlSocketNotConnected = "Control socket is not connected.";
    public const string SocketNotConnected = "Socket is not connected.";
    public const string SocketAlreadyConnected = "The socket is already connected or listening.";
    public const string SocketNotListening = "The socket is not listening.";
    public const string SocketNoLongerAccepting = "The socket is no longer accepting connections.";
    public const string UnsupportedProtocol = "Unsupported protocol.";
    public const string UnsupportedEndpoint = "Unsupported endpoint.";
    public const string OperationNotAllowed = "Operation is not allowed in the current state.";
    public const string UnresolvedHostname = "Unable to resolve hostname.";
    public const string ControlSocketTypeMismatch = "A socket of a same socket type and settings must be used as a control socket.";
    public const string OnlyStreamSocketsSupported = "Only stream sockets are supported.";
    public const string NonBlockingUnsupported = "Non-blocking sockets are not supported.";
    public const string OnlyTcpSupported = "Only TCP sockets are supported.";
    public const string SocketClosed = "Socket has been closed.";
    public const string SocketAlreadyClosed = "The socket has been already closed.";
    public const string Socks4Ipv6Unsupported = "Socks4/Socks5 does not support IPv6 protocol.";
    /// <summary>
    /// Composite format string with one placeholder, {0}, so it takes exactly one argument. For
    /// example, an argument of 5 gives "Socks4 request failed with code 5."
    /// </summary>
    public const string Socks4RequestFailed = "Socks4 request failed with code {0}.";
    public const string Socks5GeneralFailure = "General server failure.";
    public const string Socks5ConnectionNotAllowed = "Connection not allowed by ruleset.";
    public const string Socks5NetworkUnreachable = "Network unreachable.";
    public const string Socks5HostUnreachable = "Host unreachable.";
    public const string Socks5ConnectionRefused = "Connection refused.";
    public const string Socks5TtlExpired = "TTL expired.";
    public const string Socks5CommandNotSupported = "Command not supported.";
    public const string Socks5AddressTypeNotSupported = "Address type not supported.";
    public const string Socks5UnknownError = "Unknown error.";
    public const string Socks5DomainNameReturned = "Server returned domain name, but IPv4 address was expected.";
    public const string Socks5Ipv6Returned = "Server returned IPv6 address, which is not supported yet.";
    public const string Socks5UnknownAddressType = "Unknown address type.";
    public const string Socks5InvalidResponse = "Invalid Socks5 response.";
    public const string Socks5AuthenticationFailed = "Authentication failed.";
    public const string Socks5NoAcceptableAuthMethod = "No acceptable authentication method found.";
    public const string Socks5NotSupportedByServer = "Socks5 not supported by the Socks server.";
    public const string HttpProxyMethodNotSupported = "This method is not supported by a HTTP proxy.";
    public const string HttpInvalidResponse = "Invalid HTTP response.";
    /// <summary>
    /// Composite format string whose placeholders appear as {1} and then {0}, so the second format
    /// argument is printed first. For example, the arguments ("A", 7) give "Error 7 returned by a
    /// HTTP proxy (A)."
    /// </summary>
    public const string HttpProxyError = "Error {1} returned by a HTTP proxy ({0}).";
    public const string IncompleteDataSent = "An incomplete block of data was sent.";
    public const string OperationTimedOut = "An operation timed out.";
}
