/// <summary>
/// Byte-sized message codes with explicit, non-contiguous values; a byte that is not listed casts
/// to an unnamed value.
/// </summary>
internal enum MessageType2 : byte
{
	HelloRequest = 0,
	ClientHello = 1,
	ServerHello = 2,
	CertificateRequest = 11,
	ServerKeyExchange = 12,
	CertificateVerify = 13,
	ServerHelloDone = 14,
	ClientVerify = 15,
	ClientKeyExchange = 16,
	Application = 20
}
