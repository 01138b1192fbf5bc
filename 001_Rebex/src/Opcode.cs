/// <summary>
/// Nine byte opcodes, numbered 0 to 8 in declared order.
/// </summary>
internal enum Opcode : byte
{
	Op0,
	Op1,
	Op2,
	Op3,
	Op4,
	Op5,
	Op6,
	Op7,
	Op8
}
