/// <summary>
/// Exposes the current record sequence number as an unsigned 64-bit value.
/// </summary>
internal interface IRecordCounter
{
	ulong SequenceNumber { get; }
}
