/// <summary>
/// Byte-sized pre-shared key modes: PskKe is 0 and PskDheKe is 1.
/// </summary>
internal enum PskKeyExchangeMode : byte
{
	PskKe,
	PskDheKe
}
