using System;

/// <summary>A byte channel both ways: reads (<see cref="IAsyncReader"/>), writes and closes (<see cref="IAsyncStreamPipe"/>).</summary>
internal interface ChannelBase : IAsyncStreamPipe, IAsyncReader, IChannelSession, IDisposable, IFlushable
{
}
