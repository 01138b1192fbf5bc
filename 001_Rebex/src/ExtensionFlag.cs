/// <summary>
/// TLS extension type codes with explicit values that are not in numeric order.
/// </summary>
internal enum ExtensionFlag
{
	EllipticCurves = 10,
	PointFormats = 11,
	SignatureAlgorithms = 13,
	RenegotiationInfo = 65281,
	ApplicationLayerProtocol = 16
}
