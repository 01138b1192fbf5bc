/// <summary>
/// Byte signature kinds Rsa 1 and Dsa 2; zero has no member.
/// </summary>
internal enum SignatureKind : byte
{
	Rsa = 1,
	Dsa = 2,
}
