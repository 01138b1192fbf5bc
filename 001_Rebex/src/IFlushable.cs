/// <summary>
/// Contract for an object that exposes a single awaitable flush operation.
/// </summary>
internal interface IFlushable {
    System.Threading.Tasks.Task FlushAsync();
}
