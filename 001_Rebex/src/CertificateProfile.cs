/// <summary>
/// Names twenty ordinal states, Profile0 through Profile19, numbered 0 to 19 by declaration order.
/// </summary>
internal enum CertificateProfile
{
	Profile0,
	Profile1,
	Profile2,
	Profile3,
	Profile4,
	Profile5,
	Profile6,
	Profile7,
	Profile8,
	Profile9,
	Profile10,
	Profile11,
	Profile12,
	Profile13,
	Profile14,
	Profile15,
	Profile16,
	Profile17,
	Profile18,
	Profile19
}
