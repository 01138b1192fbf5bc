namespace Rebex.Net
{
	/// <summary>
	/// The condition <see cref="ISocket.Poll"/> waits for.
	/// </summary>
	public enum SocketSelectMode
	{
		SelectRead = 0,
	}
}
