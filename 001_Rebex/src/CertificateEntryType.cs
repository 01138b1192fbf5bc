/// <summary>
/// Byte-sized certificate entry kind: X509 is 0, OpenPgp is 1 and RawPublicKey is 2.
/// </summary>
internal enum CertificateEntryType : byte
{
	X509,
	OpenPgp,
	RawPublicKey
}
