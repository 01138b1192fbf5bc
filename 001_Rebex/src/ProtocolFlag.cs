/// <summary>
/// Byte severity codes 1, 3 and 4; zero and 2 have no member.
/// </summary>
internal enum ProtocolFlag : byte
{
	Notice = 1,
	Warning = 3,
	Fatal = 4
}
