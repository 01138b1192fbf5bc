namespace Rebex.Net
{
	/// <summary>
	/// Creates the sockets of a connection.
	/// </summary>
	public interface ISocketFactory
	{
	}
}
