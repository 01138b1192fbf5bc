namespace Rebex.Net
{
	/// <summary>
	/// The detailed kind of failure a <see cref="ProxySocketException"/> reports.
	/// </summary>
	public enum ProxySocketExceptionStatus
	{
		NameResolutionFailure = 1,
		ConnectFailure = 2,
		ReceiveFailure = 3,
		ProtocolError = 7,
		ConnectionClosed = 8,
		ServerProtocolViolation = 11,
		ProxyNameResolutionFailure = 15,
		UnclassifiableError = 16,
		NotConnected = 100,
		SocketError = 101,
		AsyncError = 102,
		SendRetryTimeout = 103,
	}
}
