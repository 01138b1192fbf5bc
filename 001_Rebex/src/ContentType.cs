/// <summary>
/// Byte-sized message type codes, each set explicitly; MessageHash is 254 even though it is
/// declared before Internal1 to Internal3, which take 111 to 113.
/// </summary>
internal enum ContentType : byte
{
	HelloRequest = 0,
	HelloRetryRequest = 6,
	ClientHello = 1,
	ServerHello = 2,
	NewSessionTicket = 4,
	EndOfEarlyData = 5,
	EncryptedExtensions = 8,
	Certificate = 11,
	CertificateRequest = 13,
	CertificateVerify = 15,
	Finished = 20,
	KeyUpdate = 24,
	MessageHash = 254,
	Internal1 = 111,
	Internal2 = 112,
	Internal3 = 113
}
