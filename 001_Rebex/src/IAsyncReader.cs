/// <summary>
/// Asynchronous channel reader that fills a byte segment and returns an integer count.
/// </summary>
internal interface IAsyncReader : IChannelSession, System.IDisposable, IFlushable {
    System.Threading.Tasks.Task<int> ReadSomeAsync(System.ArraySegment<byte> segment);
}
