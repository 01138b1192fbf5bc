/// <summary>
/// Byte packet kinds numbered 0 to 2, with Reserved fixed at 255.
/// </summary>
internal enum PacketType2 : byte
{
	Data,
	Control,
	Ping,
	Reserved = 255
}
