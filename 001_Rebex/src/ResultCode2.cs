/// <summary>
/// Codes run from -1 (Unknown) to 15; Success is 0, hence the default.
/// </summary>
internal enum ResultCode2
{
	Unknown = -1,
	Success,
	Code1,
	Code2,
	Code3,
	Code4,
	Code5,
	Code6,
	Code7,
	Code8,
	Code9,
	Code10,
	Code11,
	Code12,
	Code13,
	Code14,
	Code15
}
