/// <summary>
/// Four extension kinds, implicitly numbered 0 to 3 in declared order.
/// </summary>
internal enum ExtensionKind2
{
	ServerName,
	MaxFragment,
	StatusRequest,
	SupportedGroups
}
