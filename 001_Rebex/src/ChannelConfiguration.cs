/*
 * Bundles everything a channel needs into one object whose values are set once in the constructor
 * and only read afterward: the receive, send and logger request handlers, a log sink, handshake
 * settings, and factory and callback delegates. The constructor rejects null for every reference
 * argument except the message handler, which falls back to a no-op instead.
 */
using System;
using System.Threading.Tasks;

internal class ChannelConfiguration
{
    public ChannelConfiguration(int channelId, IRequestHandler<Tls13Result<SegmentBuffer>> receiveNode, IRequestHandler<Tls13Result<InboundMessage>> sendNode, IRequestHandler<object> loggerNode, Func<Task> getDataFlowCompletedTaskFunc, Func<IRetryPolicy, ISessionContext> networkContextFactory, Func<Tls13Error, ISessionContext, Task> messageHandler, HandshakeSettings2 channelSettings, ILogSink log)
    {
        // Argument validation
        if (receiveNode == null) throw new ArgumentNullException(nameof(receiveNode));
        if (sendNode == null) throw new ArgumentNullException(nameof(sendNode));
        if (loggerNode == null) throw new ArgumentNullException(nameof(loggerNode));
        if (getDataFlowCompletedTaskFunc == null) throw new ArgumentNullException(nameof(getDataFlowCompletedTaskFunc));
        if (networkContextFactory == null) throw new ArgumentNullException(nameof(networkContextFactory));
        if (channelSettings == null) throw new ArgumentNullException(nameof(channelSettings));
        if (log == null) throw new ArgumentNullException(nameof(log));

        // Setup internal state
        ChannelId = channelId;
        ReceiveNode = receiveNode;
        SendNode = sendNode;
        LoggerNode = loggerNode;
        Log = log;
        GetDataFlowCompletedTaskFunc = getDataFlowCompletedTaskFunc;
        NetworkContextFactory = networkContextFactory;
        ChannelSettings = channelSettings;
        // A null message handler becomes a callback that ignores the error and context and returns
        // an already completed task, so callers can invoke MessageHandler without checking it for
        // null.
        MessageHandler = messageHandler ?? ((error, context) => TaskUtilities.CompletedTask);
    }

    /// <summary>
    /// ChannelId is not validated, so any int, including zero or a negative value, is stored as
    /// given.
    /// </summary>
    public int ChannelId { get; private set; }

    public IRequestHandler<Tls13Result<SegmentBuffer>> ReceiveNode { get; private set; }
    public IRequestHandler<Tls13Result<InboundMessage>> SendNode { get; private set; }
    public IRequestHandler<object> LoggerNode { get; private set; }
    public ILogSink Log { get; private set; }
    /// <summary>
    /// The constructor only stores this and the other delegates and never calls them, so their work
    /// happens only when a consumer invokes them.
    /// </summary>
    public Func<Task> GetDataFlowCompletedTaskFunc { get; private set; }
    public Func<IRetryPolicy, ISessionContext> NetworkContextFactory { get; private set; }
    public HandshakeSettings2 ChannelSettings { get; private set; }
    public Func<Tls13Error, ISessionContext, Task> MessageHandler { get; private set; }
}
