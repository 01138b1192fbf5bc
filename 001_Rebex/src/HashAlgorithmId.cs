/// <summary>
/// Hash identifiers with explicit codes; value 3 has no member here.
/// </summary>
internal enum HashAlgorithmId
{
	None = 0,
	Md5 = 1,
	Sha1 = 2,
	Sha256 = 4,
	Sha384 = 5,
	Sha512 = 6
}
