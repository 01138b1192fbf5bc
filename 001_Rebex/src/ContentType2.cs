/// <summary>
/// Byte-sized record type: ChangeCipherSpec 20, Alert2 21, Handshake 22 and ApplicationData2 23.
/// </summary>
internal enum ContentType2 : byte
{
	Invalid = 0,
	ChangeCipherSpec = 20,
	Handshake = 22,
	Alert2 = 21,
	ApplicationData2 = 23
}
