/// <summary>
/// Four outcome values: None is 0, Success 1, Failure 2 and Pending 3.
/// </summary>
internal enum EndpointRole
{
	None,
	Success,
	Failure,
	Pending
}
