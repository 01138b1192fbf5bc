/// <summary>
/// Four retry modes numbered 0 to 3; Immediate is the default.
/// </summary>
internal enum RetryMode
{
	Immediate,
	Linear,
	Exponential,
	Custom,
}
