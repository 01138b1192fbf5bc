/// <summary>
/// Four levels numbered 0 (Legacy, the default) to 3 (Strict).
/// </summary>
internal enum CompatibilityLevel
{
	Legacy,
	Compatible,
	Modern,
	Strict
}
