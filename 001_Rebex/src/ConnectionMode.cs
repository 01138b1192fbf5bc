/// <summary>
/// Two endpoint roles; Client is zero and therefore the default.
/// </summary>
internal enum ConnectionMode
{
	Client,
	Server
}
