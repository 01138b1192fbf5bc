/// <summary>
/// Byte-sized record type; only ChangeCipherSpec is set (20), so Handshake, Alert2 and
/// ApplicationData2 follow implicitly as 21, 22 and 23.
/// </summary>
internal enum ContentType2 : byte
{
	Invalid = 0,
	ChangeCipherSpec = 20,
	Handshake,
	Alert2,
	ApplicationData2
}
