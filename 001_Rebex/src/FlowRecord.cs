/// <summary>
/// One entry of a connection's data flow history: the node that handled the data and the data.
/// </summary>
internal sealed class FlowRecord
{
	private readonly IOperation node;

	private readonly object result;

	public FlowRecord(IOperation node, object result)
	{
		this.node = node;
		this.result = result;
	}

	public string NodeId
	{
		get { return node == null ? null : node.Label; }
	}

	public object Result
	{
		get { return result; }
	}
}
