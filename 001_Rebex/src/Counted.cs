using System.Threading.Tasks;

/// <summary>
/// A completion source whose task the channel and handshake code hand out and complete once, often from inside
/// a data flow node; the awaiting code resumes on the thread pool, not inside the node that completed it.
/// </summary>
internal class Counted<T> : TaskCompletionSource<T>
{
	public Counted()
		: base(TaskCreationOptions.RunContinuationsAsynchronously)
	{
	}
}
