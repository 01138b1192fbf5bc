namespace Rebex.Net
{
	/// <summary>
	/// The kind of failure a <see cref="NetworkSessionException"/> reports. Values that have a
	/// System.Net.WebExceptionStatus namesake carry the same number.
	/// </summary>
	public enum NetworkSessionExceptionStatus
	{
		NameResolutionFailure = 1,
		ConnectFailure = 2,
		ProtocolError = 7,
		ConnectionClosed = 8,
		ServerProtocolViolation = 11,
		Timeout = 14,
		UnclassifiableError = 16,
		OperationFailure = 100,
		SocketError = 101,
		AsyncError = 102,
	}
}
