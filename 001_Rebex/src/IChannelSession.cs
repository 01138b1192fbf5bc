using System;

/// <summary>An open channel: it can be flushed and disposed.</summary>
internal interface IChannelSession : IDisposable, IFlushable
{
}
