/// <summary>
/// 16-bit key exchange group codes, each set explicitly, with None as 0.
/// </summary>
internal enum NamedGroup : ushort
{
	None = 0,
	Secp256r1 = 23,
	Secp384r1 = 24,
	Secp521r1 = 25,
	X25519 = 29,
	X448 = 30,
	Ffdhe2048 = 256,
	Ffdhe3072 = 257,
	Ffdhe4096 = 258,
	Ffdhe6144 = 259,
	Ffdhe8192 = 260
}
