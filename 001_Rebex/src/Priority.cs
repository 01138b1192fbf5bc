/// <summary>
/// Byte priorities from 1 to 3; the default, zero, names no member.
/// </summary>
internal enum Priority : byte
{
	Low = 1,
	Normal,
	High
}
