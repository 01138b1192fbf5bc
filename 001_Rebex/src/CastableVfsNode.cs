/// <summary>
/// A base type for nodes that resolve themselves as a requested type.
/// </summary>
internal abstract class CastableVfsNode : IServiceLocator
{
    /// <inheritdoc />
    public virtual TNodeType Resolve<TNodeType>() where TNodeType : class
    {
        return this as TNodeType;
    }
}
