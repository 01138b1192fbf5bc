/// <summary>
/// Two routing kinds; Direct is zero and therefore the default.
/// </summary>
internal enum ProxyKind
{
	Direct,
	Tunneled
}
