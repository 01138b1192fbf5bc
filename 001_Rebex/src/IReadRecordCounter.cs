/// <summary>
/// Adds NextSequenceNumber, which returns a ulong, to a record counter.
/// </summary>
internal interface IReadRecordCounter : IRecordCounter
{
	ulong NextSequenceNumber();
}
