/// <summary>
/// 16-bit cipher suite codes from 4865 to 4869, with None as 0.
/// </summary>
internal enum CipherSuite2 : ushort
{
	None = 0,
	Aes128GcmSha256 = 4865,
	Aes256GcmSha384 = 4866,
	ChaCha20Poly1305Sha256 = 4867,
	Aes128CcmSha256 = 4868,
	Aes128Ccm8Sha256 = 4869
}
