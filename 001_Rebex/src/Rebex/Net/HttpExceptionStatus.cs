/*
 * HTTP failure reasons; implicit members continue from the explicit anchors, so 5, 12 and 13 are
 * unnamed and UnknownError ends up as 16.
 */
namespace Rebex.Net
{
	internal enum HttpExceptionStatus
	{
		NameResolutionFailure = 1,
		ConnectFailure,
		ReceiveFailure,
		SendFailure,
		RequestCanceled = 6,
		ProtocolError,
		ConnectionClosed,
		TrustFailure,
		SecureChannelFailure,
		ServerProtocolViolation,
		Timeout = 14,
		ProxyNameResolutionFailure,
		UnknownError
	}
}
