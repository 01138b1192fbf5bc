/// <summary>
/// Record state that can also hand out the next sequence number as a ulong.
/// </summary>
internal interface Context : IRecordState
{
	ulong NextSequenceNumber();
}
