namespace Rebex.Net
{
	/// <summary>
	/// Whether a socket still has a live connection.
	/// </summary>
	public enum SocketState
	{
		NotConnected = 0,
		Connected = 1,
	}
}
