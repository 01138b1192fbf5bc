/// <summary>
/// Asynchronous channel writer with segment writes, flushing and an asynchronous close.
/// </summary>
internal interface IAsyncStreamPipe : IChannelSession, System.IDisposable, IFlushable {
    System.Threading.Tasks.Task<int> WriteSegmentAsync(System.ArraySegment<byte> segment);
    System.Threading.Tasks.Task CloseAsync();
}
