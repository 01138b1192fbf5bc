/*
 * Handles a request within a session context, either awaited or through a bool TryExecute.
 */
using System.Threading.Tasks;

internal interface IRequestHandler<in TRequest> : IOperation
{
	Task Execute(TRequest request, ISessionContext context);

	bool TryExecute(TRequest request, ISessionContext context);
}
