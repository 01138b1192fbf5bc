/// <summary>
/// 16-bit signature scheme codes, each set explicitly, so the listing order has no effect on any
/// value; the two SHA-1 schemes come last but have the lowest codes after None, which is 0.
/// </summary>
internal enum SignatureScheme : ushort
{
	None = 0,
	RsaPkcs1Sha256 = 1025,
	RsaPkcs1Sha384 = 1281,
	RsaPkcs1Sha512 = 1537,
	EcdsaSecp256r1Sha256 = 1027,
	EcdsaSecp384r1Sha384 = 1283,
	EcdsaSecp521r1Sha512 = 1539,
	RsaPssRsaeSha256 = 2052,
	RsaPssRsaeSha384 = 2053,
	RsaPssRsaeSha512 = 2054,
	Ed25519 = 2055,
	Ed448 = 2056,
	RsaPssPssSha256 = 2057,
	RsaPssPssSha384 = 2058,
	RsaPssPssSha512 = 2059,
	RsaPkcs1Sha1 = 513,
	EcdsaSha1 = 515
}
