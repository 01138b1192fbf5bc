/// <summary>
/// Record state that reports its current 64-bit sequence number.
/// </summary>
internal interface IRecordState
{
	ulong SequenceNumber { get; }
}
