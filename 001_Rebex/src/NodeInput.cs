/// <summary>An item queued at a dataflow node together with the session it belongs to.</summary>
internal sealed class NodeInput<T>
{
	public NodeInput(T value, ISessionContext context)
	{
		Value = value;
		Context = context;
	}

	public T Value { get; private set; }

	public ISessionContext Context { get; private set; }
}
