/// <summary>
/// 16-bit protocol version codes: Tls10 through Tls13 are 769 to 772, and None is 0.
/// </summary>
internal enum ProtocolVersion : ushort
{
	None = 0,
	Tls10 = 769,
	Tls11 = 770,
	Tls12 = 771,
	Tls13 = 772
}
