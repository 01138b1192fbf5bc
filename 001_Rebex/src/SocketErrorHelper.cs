using System.Globalization;
using System.Net.Sockets;

/// <summary>
/// Reads the Winsock error code and the message of a <see cref="SocketException"/>.
/// </summary>
internal static class SocketErrorHelper
{
	public static int GetErrorCode(SocketException error)
	{
		return (int)error.SocketErrorCode;
	}

	public static string GetErrorMessage(SocketException error)
	{
		string message = error.Message;
		if (string.IsNullOrEmpty(message))
			message = string.Format(CultureInfo.InvariantCulture, "Socket error {0}.", GetErrorCode(error));
		return message;
	}
}
