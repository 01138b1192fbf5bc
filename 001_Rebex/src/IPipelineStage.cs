/// <summary>
/// Handler of TInput onto which a next handler of TOutput is attached.
/// </summary>
internal interface IPipelineStage<in TInput, out TOutput> : IRequestHandler<TInput>, IOperation
{
	void Attach(IRequestHandler<TOutput> next);
}
