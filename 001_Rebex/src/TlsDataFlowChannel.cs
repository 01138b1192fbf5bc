/*
 * Carries TLS 1.3 application data and alerts between callers and a receive node and a send node,
 * with every state change serialized through one actor node. Public calls such as
 * WriteSegmentAsync, ReadSomeAsync, SendAsync and UpdateKeys wrap their work in an operation that
 * RunOperationAsync posts to the actor. HandleActorAsync then runs that operation or routes an
 * error to HandleConnectionErrorAsync. Received bytes are queued in m_pendingBuffers and copied
 * out by ProcessReceivedBytes. Only one receive request is outstanding at a time, and later reads
 * wait in m_pendingWrites until ProcessPendingRequestsAsync drains them. Shutdown goes through
 * GetDataFlowTaskAsync, which closes, cancels, completes the nodes, drains the actor and then
 * frees buffers and keys.
 */
#pragma warning disable 649

#region Using directives

using Rebex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#endregion

/// <summary>
/// Represents a TLS 1.3 data flow channel that moves application data between the upper stream interface and the lower send and receive nodes.
/// </summary>
internal class TlsDataFlowChannel : ITlsSocket, ChannelBase, IAsyncStreamPipe, IStreamSender, IAsyncReader, IChannelSession, IDisposable, IFlushable, IAsyncCounter
{
    #region Constants

    /// <summary>
    /// Wrapped in a Tls13Exception when the send node rejects a message in PostMessageAsync.
    /// </summary>
    private const string SendNotAcceptedMessage = "SendAsync - could not accept input.";
    /// <summary>
    /// Wrapped in a Tls13Exception when the receive node rejects a request in SendRecordAsync.
    /// </summary>
    private const string ReceiveNotAcceptedMessage = "ReceiveAsync - could not accept input.";
    public const string LogPrefix = "TlsDataFlowChannel (1.3): ";
    /// <summary>
    /// Result recorded when the stream is closed: close-notify handling, a custom-mode request, or
    /// a non-data record with no payload.
    /// </summary>
    private const int ClosedResult = -1;
    /// <summary>
    /// Starting result for a received record; it is also the value CanSignalDataAvailable compares
    /// against.
    /// </summary>
    private const int EmptyResult = 0;
    /// <summary>
    /// Result for a non-data record that carries a payload (see GetCompletionResult).
    /// </summary>
    private const int DataResult = 1;

    #endregion

    #region Fields

    /// <summary>
    /// Serializing node: operations from RunOperationAsync and error results all pass through
    /// HandleActorAsync one message at a time.
    /// </summary>
    private readonly SurrogateNode<Tls13Result<ChannelMessage>> m_actorNode;
    private readonly Func<Task> m_dataFlowMainTask;
    /// <summary>
    /// Handed to the actor surrogate. It is set in the constructor and reset just before the actor
    /// is run to completion during shutdown.
    /// </summary>
    private readonly ErrorPropagation m_errorPropagation;
    private readonly ChannelLifetime m_channelState;
    private readonly ILogSink m_log;
    private readonly IRequestHandler<object> m_innerNode;
    private readonly Func<IRetryPolicy, ISessionContext> m_statusSelector;
    private readonly Func<Tls13Error, ISessionContext, Task> m_messageHandler;
    /// <summary>
    /// Decrypted application data not yet handed to a reader, in arrival order;
    /// ProcessReceivedBytes dequeues from the front.
    /// </summary>
    private readonly Queue<ByteSegment<byte>> m_pendingBuffers;
    private readonly IRequestHandler<Tls13Result<SegmentBuffer>> m_receiveNode;
    /// <summary>
    /// Read requests that arrived while a receive request was already outstanding
    /// (m_receivePending); ProcessPendingRequestsAsync replays them.
    /// </summary>
    private readonly Queue<WriteRequest> m_pendingWrites;
    /// <summary>
    /// Requests handed to the send or receive node and not yet handled by the actor; CancelPending
    /// cancels each one's source.
    /// </summary>
    private readonly List<Cancellation> m_connections;
    private readonly IRequestHandler<Tls13Result<InboundMessage>> m_sendNode;
    private readonly HandshakeTimeouts m_timeouts;
    private readonly int m_connectionId;
    private readonly string m_disposedMessage;
    /// <summary>
    /// True after SendRecordAsync posts a receive request and until ProcessPendingRequestsAsync
    /// clears it, so only one receive is in flight.
    /// </summary>
    private bool m_receivePending;
    /// <summary>
    /// Schedule used for new records. It is read and replaced only inside actor operations, so it
    /// changes in order with queued sends.
    /// </summary>
    private Maybe<CipherSuiteDescriptor> m_keySchedule;
    /// <summary>
    /// Unread remainder of the segment being consumed; it shrinks as ProcessReceivedBytes slices
    /// bytes off the front.
    /// </summary>
    private ByteSegment<byte> m_currentChunk;
    /// <summary>
    /// Whole segment m_currentChunk was cut from, kept so the full chunk can be released once its
    /// bytes are consumed.
    /// </summary>
    private ByteSegment<byte> m_currentBuffer;
    /// <summary>
    /// Incremented atomically by NextRequestId, so the first request gets id 1.
    /// </summary>
    private int m_requestId;

    #endregion

    #region Constructors

    /// <summary>
    /// Copies nodes, log, factories and timeouts from the configuration and builds the actor node
    /// around HandleActorAsync. Start must be called before the send, receive and inner nodes run.
    /// </summary>
    public TlsDataFlowChannel(ChannelConfiguration tlsDataFlowChannelData)
    {
        // The disposed message is formatted before the null check so that ThrowIfDisposed has its
        // text from the start.
        string disposedMessageFormat = "TLS 1.3: Cannot access a disposed instance ({0}).";
        m_disposedMessage = StringFormatter.Format(disposedMessageFormat, new object[] { typeof(TlsDataFlowChannel).FullName });
        if (tlsDataFlowChannelData == null)
        {
            throw new ArgumentNullException(nameof(tlsDataFlowChannelData));
        }

        m_connectionId = tlsDataFlowChannelData.ChannelId;
        m_channelState = new ChannelLifetime();
        m_receiveNode = tlsDataFlowChannelData.ReceiveNode;
        m_sendNode = tlsDataFlowChannelData.SendNode;
        m_innerNode = tlsDataFlowChannelData.LoggerNode;
        m_log = tlsDataFlowChannelData.Log;
        m_statusSelector = tlsDataFlowChannelData.NetworkContextFactory;
        // The configured handler is adapted to a Task-returning delegate so that RunOperationAsync
        // and InvalidateAsync can await it.
        m_messageHandler = AsyncHelper.ToTaskFunc<Tls13Error, ISessionContext>(tlsDataFlowChannelData.MessageHandler);
        m_timeouts = tlsDataFlowChannelData.ChannelSettings.Timeouts;
        m_pendingBuffers = new Queue<ByteSegment<byte>>();
        m_currentChunk = m_currentBuffer = ByteSegment<byte>.Empty;
        m_dataFlowMainTask = tlsDataFlowChannelData.GetDataFlowCompletedTaskFunc;
        m_errorPropagation = new ErrorPropagation();
        // Set before the surrogate is built; GetDataFlowTaskAsync resets it just before running
        // the actor to completion.
        m_errorPropagation.TrySet();
        IPipelineStage<Tls13Result<ChannelMessage>, Unit> actorStage = NodeFactory.CreateNodeWithContext<Tls13Result<ChannelMessage>>(HandleActorAsync, OpenState.Reading);
        // The surrogate starts with an already-completed task and sends node failures to
        // OnNodeErrorAsync, which posts them back into the actor as internal errors.
        m_actorNode = NodeExtensions.WithSurrogate<Tls13Result<ChannelMessage>>(actorStage, () => TaskUtilities.CompletedTask, OnNodeErrorAsync, m_errorPropagation);
        m_requestId = 0;
        m_keySchedule = Maybe<CipherSuiteDescriptor>.None;
        m_pendingWrites = new Queue<WriteRequest>();
        m_connections = new List<Cancellation>();
        m_receivePending = false;
    }

    #endregion

    #region Public Properties

    /// <summary> Gets the connection ID of this TLS data flow. </summary>
    public int ConnectionId
    {
        get
        {
            // Every accessor below runs the same disposal check, so no state is reachable through
            // properties after MarkDisposed.
            ThrowIfDisposed();
            return m_connectionId;
        }
    }

    /// <summary> Gets the descriptive name of this channel. </summary>
    public string Name
    {
        get
        {
            ThrowIfDisposed();
            return LogPrefix;
        }
    }

    protected ChannelLifetime ChannelState
    {
        get
        {
            ThrowIfDisposed();
            return m_channelState;
        }
    }

    protected IRequestHandler<Tls13Result<ChannelMessage>> ActorNode
    {
        get
        {
            ThrowIfDisposed();
            return m_actorNode;
        }
    }

    protected IRequestHandler<object> InnerNode
    {
        get
        {
            ThrowIfDisposed();
            return m_innerNode;
        }
    }

    protected Func<IRetryPolicy, ISessionContext> StatusSelector
    {
        get
        {
            ThrowIfDisposed();
            return m_statusSelector;
        }
    }

    /// <summary> Gets the internal collection of buffers. </summary>
    protected Queue<ByteSegment<byte>> PendingBuffers
    {
        get
        {
            ThrowIfDisposed();
            return m_pendingBuffers;
        }
    }

    protected IRequestHandler<Tls13Result<SegmentBuffer>> ReceiveNode
    {
        get
        {
            ThrowIfDisposed();
            return m_receiveNode;
        }
    }

    protected IRequestHandler<Tls13Result<InboundMessage>> SendNode
    {
        get
        {
            ThrowIfDisposed();
            return m_sendNode;
        }
    }

    protected Func<Task> DataFlowMainTask
    {
        get
        {
            ThrowIfDisposed();
            return m_dataFlowMainTask;
        }
    }

    protected Maybe<CipherSuiteDescriptor> KeySchedule
    {
        get
        {
            ThrowIfDisposed();
            return m_keySchedule;
        }
    }

    /// <summary>
    /// Returns the same node RunOperationAsync posts to, so a message posted here is handled by
    /// HandleActorAsync like an internal operation.
    /// </summary>
    public IRequestHandler<Tls13Result<ChannelMessage>> Events
    {
        get
        {
            ThrowIfDisposed();
            return m_actorNode;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Encrypts one application-data record. The returned task is the completion carried by the
    /// InboundMessage, not the actor's own task.
    /// </summary>
    public virtual Task<int> WriteSegmentAsync(ArraySegment<byte> data)
    {
        ThrowIfDisposed();
        EnsureAccepting();
        // An empty segment returns 0 at once and never reaches the actor or the send node.
        if (data.Count == 0)
        {
            return TaskUtilities.ZeroTask;
        }

        Counted<int> completion = new Counted<int>();
        return RunOperationAsync(() =>
        {
            try
            {
                // State is checked again inside the actor because the channel may close between
                // queueing and running. The key schedule is captured here, at run time, so an
                // UpdateKeys queued earlier applies.
                ThrowIfDisposed();
                EnsureAccepting();
                Maybe<CipherSuiteDescriptor> keySchedule = m_keySchedule;
                return SendMessageAsync(new PayloadEnvelope(data, ContentType2.ApplicationData2), keySchedule, completion, CancellationToken.None);
            }
            catch (Exception e)
            {
                // The completion is faulted before rethrowing, so a caller awaiting it sees the
                // failure even if the actor does not surface it.
                completion.TrySetException(e);
                throw;
            }
        }, completion, WriteMode.Complete);
    }

    /// <summary>
    /// Begins the close once. Callers after the first only wait on ClosedTask. The first caller
    /// queues a close-notify send, waits up to CloseTimeout, logs any failure and marks the channel
    /// closed in every case.
    /// </summary>
    public virtual async Task CloseAsync()
    {
        ThrowIfDisposed();
        if (!m_channelState.TryBeginClose())
        {
            await m_channelState.ClosedTask.ConfigureAwait(false);
            return;
        }

        try
        {
            try
            {
                Counted<int> completion = new Counted<int>();
                // CompleteReceiveAsync runs inside the actor, so the alert is ordered after every
                // write queued before the close.
                await RunOperationAsync(async () => await CompleteReceiveAsync(completion).ConfigureAwait(false), completion, WriteMode.Complete).ConfigureAwait(false);
                await TaskExtensions2.Timeout2(m_channelState.ClosedTask, m_timeouts.CloseTimeout).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogHelper.Write(m_log, LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Exception while shutdown: {0}", new object[] { e });
            }
        }
        finally
        {
            m_channelState.MarkClosed();
        }
    }

    /// <summary>
    /// Fills the caller's segment with decrypted data. The result is the byte count, or a negative
    /// result once the stream is closed.
    /// </summary>
    public virtual Task<int> ReadSomeAsync(ArraySegment<byte> data)
    {
        ThrowIfDisposed();
        if (data.Count == 0)
        {
            // A zero-length read returns 0 without queuing anything, so it cannot be used to wait
            // for data.
            return TaskUtilities.ZeroTask;
        }

        return ReceiveCoreAsync((ByteSegment<byte>)data, WriteMode.Complete, CancellationToken.None, m_timeouts.ReadTimeout);
    }

    public void Dispose()
    {
        // Blocks the calling thread until the whole shutdown sequence in FlushAsync completes or
        // times out.
        FlushAsync().Wait();
    }

    public async Task FlushAsync()
    {
        // Both the setup of the shutdown and the task it returns are bounded by CloseTimeout.
        Task mainTask = await TaskExtensions2.Timeout(GetDataFlowTaskAsync(), m_timeouts.CloseTimeout).ConfigureAwait(false);
        await TaskExtensions2.Timeout2(mainTask, m_timeouts.CloseTimeout).ConfigureAwait(false);
    }

    /// <summary>
    /// Handles the receive node's report for one request. Application data is queued and either
    /// copied into the request's buffer or signalled as available. Other record types complete the
    /// request, or re-issue it when it is not ready.
    /// </summary>
    public virtual async Task ProcessReceivedMessageAsync(ReceivedDataMessage receivedMessage)
    {
        ThrowIfDisposed();
        EnsureRunning();
        if (receivedMessage == null)
            throw new ArgumentNullException(nameof(receivedMessage));
        // Custom-mode requests are completed with -1 and take no part in buffering or draining.
        if (receivedMessage.Request.Mode == RetryMode.Custom)
        {
            receivedMessage.Request.Record(-1);
            return;
        }

        SegmentBuffer receiveNode = receivedMessage.Request as SegmentBuffer;
        Exception exception = null;
        try
        {
            ByteSegment<byte> buffer = receivedMessage.Data;
            // Example: a request with a 10-byte buffer that is not ready, receiving 6 bytes, is
            // not signalled, so ProcessReceivedBytes copies all 6 and records 6.
            int result = EmptyResult;
            if (receivedMessage.ContentType == ContentType2.ApplicationData2)
            {
                if (buffer.IsEmpty)
                {
                    m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Received empty application data.");
                }

                // The segment is queued before the check, so HasPendingData is true here, and the
                // ternary returns 1 whenever the request is ready.
                EnqueueBuffer(buffer);
                result = CanSignalDataAvailable(receiveNode, result) ? 1 : ProcessReceivedBytes(receivedMessage.Request.Buffer);
                receiveNode.MarkDataReceived();
            }
            else
            {
                // Non-data record: -1 when the request has no payload, otherwise 1.
                result = GetCompletionResult(receiveNode);
                receiveNode.MarkProcessed();
                // A request that is not ready is re-issued through SendRecordAsync with its own
                // buffer, completion, token and delay, and nothing is recorded on this pass.
                if (IsNotReady(receiveNode))
                {
                    await SendRecordAsync(receiveNode.Buffer, m_keySchedule, receiveNode.Completion.GetValueOrDefault(), receiveNode.CancelToken, receiveNode.Delay).ConfigureAwait(false);
                    return;
                }
            }

            receiveNode.Record(result);
            // After a request completes the receive slot is free, so queued reads in
            // m_pendingWrites get their turn.
            await ProcessPendingRequestsAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            // Any failure here invalidates the whole channel, not just this request.
            await FaultAsync(exception, receiveNode.Completion).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Completes a send request with the byte count reported by the send node; a failure faults the
    /// channel and the request's completion.
    /// </summary>
    public virtual async Task ProcessSentMessageAsync(DataSentMessage sendMessage)
    {
        ThrowIfDisposed();
        EnsureRunning();
        if (sendMessage == null)
            throw new ArgumentNullException(nameof(sendMessage));

        InboundMessage sendNode = sendMessage.Request;
        Exception exception = null;
        try
        {
            sendNode.MarkProcessed();
            sendNode.Record(sendMessage.BytesSent);
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            await FaultAsync(exception, sendNode.Completion).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Runs an operation queued by RunOperationAsync. If the operation fails, the channel is
    /// faulted and the operation's Throttle receives the exception.
    /// </summary>
    public virtual async Task ProcessSendOperationAsync(AsyncActionWrapper message)
    {
        ThrowIfDisposed();
        EnsureRunning();
        Exception exception = null;
        if (message == null)
            throw new ArgumentNullException(nameof(message));

        try
        {
            await message.StartAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            await FaultAsync(exception, (Maybe<Counted<int>>)message.Throttle).ConfigureAwait(false);
            message.Throttle.TrySetException(exception);
        }
    }

    /// <summary>
    /// Sends one record with an optional one-off key schedule and a schedule to switch to after the
    /// send. With stopSend the send side is closed afterwards, and the result is the shared
    /// close-notify completion.
    /// </summary>
    public virtual Task<int> SendAsync(PayloadEnvelope sendDataInfo, Maybe<CipherSuiteDescriptor> dataKeySchedule, Maybe<CipherSuiteDescriptor> newKeyScheduleAfterSend, bool stopSend)
    {
        ThrowIfDisposed();
        EnsureAccepting();
        bool exceptionEncountered = false;
        try
        {
            ByteSegment<byte> payload = sendDataInfo.Payload;
            // An empty payload sends nothing. With stopSend it still closes both the send side and
            // the channel and returns 0.
            if (payload.IsEmpty)
            {
                if (stopSend)
                {
                    m_channelState.MarkSendClosed();
                    m_channelState.MarkClosed();
                }

                return TaskUtilities.ZeroTask;
            }

            // With stopSend the caller's task is CloseNotifyCompletion, the same object
            // CompleteReceiveAsync settles, so a close already in progress and this send share one
            // result.
            Counted<int> completion = stopSend ? m_channelState.CloseNotifyCompletion : new Counted<int>();
            return RunOperationAsync(async () =>
            {
                try
                {
                    try
                    {
                        ThrowIfDisposed();
                        EnsureAccepting();
                        // dataKeySchedule, when present, overrides the current schedule for this
                        // record only.
                        Maybe<CipherSuiteDescriptor> keySchedule = dataKeySchedule.Or(m_keySchedule);
                        Task task = SendMessageAsync(sendDataInfo, keySchedule, completion, CancellationToken.None);
                        await task.ConfigureAwait(false);
                        // The new schedule is stored only after SendMessageAsync's task completes
                        // and only if the send did not throw. Later operations in the actor pick
                        // it up.
                        m_keySchedule = newKeyScheduleAfterSend.Or(m_keySchedule);
                    }
                    catch (Exception e)
                    {
                        // Failures go to the completion and are not rethrown, so the actor
                        // operation itself completes normally.
                        completion.TrySetException(e);
                    }
                }
                finally
                {
                    if (stopSend)
                    {
                        m_channelState.MarkSendClosed();
                    }
                }
            }, completion, WriteMode.Complete);
        }
        catch (Exception)
        {
            // Reached only by exceptions thrown while the operation is being built; a failure
            // inside the returned task is handled by the inner catch instead.
            exceptionEncountered = true;
            throw;
        }
        finally
        {
            if (exceptionEncountered && stopSend)
            {
                // If the send could not be queued at all, a stopping send still closes the
                // channel, so callers do not wait on a close that will not come.
                m_channelState.MarkSendClosed();
                m_channelState.MarkClosed();
            }
        }
    }

    public Task<int> SendAsync(PayloadEnvelope sendDataInfo, Maybe<CipherSuiteDescriptor> dataKeySchedule, Maybe<CipherSuiteDescriptor> newKeyScheduleAfterSend)
    {
        return SendAsync(sendDataInfo, dataKeySchedule, newKeyScheduleAfterSend, false);
    }

    public virtual Task<int> ReceiveAsync(WriteMode mode)
    {
        return ReceiveAsync(mode, m_timeouts.ReadTimeout);
    }

    /// <summary>
    /// Posts a receive request with an empty buffer. Nothing is copied; with Complete mode the task
    /// resolves to 1 when a ready request sees data, or to a close result.
    /// </summary>
    public Task<int> ReceiveAsync(WriteMode mode, TimeSpan readTimeout)
    {
        ThrowIfDisposed();
        return ReceiveCoreAsync(ByteSegment<byte>.Empty, mode, CancellationToken.None, readTimeout);
    }

    /// <summary>
    /// Creates an ApplicationDataChannel request, tracks it through the actor so cancellation can
    /// reach it, and returns the session context built for it.
    /// </summary>
    public virtual async Task<ISessionContext> ReadMessage()
    {
        ThrowIfDisposed();
        EnsureRunning();
        ApplicationDataChannel request = CreateRequest();
        ISessionContext context = m_statusSelector(request);
        await RunOperationAsync(async () =>
        {
            try
            {
                await AddConnection(request).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }, WriteMode.Complete).ConfigureAwait(false);
        return context;
    }

    /// <summary>
    /// Replaces the key schedule inside the actor. Default mode makes the returned task complete
    /// with 0 once the operation has been handed to the actor, without waiting on any completion.
    /// </summary>
    public virtual Task UpdateKeys(Maybe<CipherSuiteDescriptor> keySchedule)
    {
        return RunOperationAsync(() =>
        {
            m_keySchedule = keySchedule;
            return TaskUtilities.CompletedTask;
        }, WriteMode.Default);
    }

    /// <summary>
    /// Counts buffered bytes inside the actor, so the figure is consistent with ongoing reads.
    /// Example: queued segments of 5 and 3 bytes plus 2 unread in the current chunk give 10.
    /// </summary>
    Task<int> IAsyncCounter.CountAsync()
    {
        ThrowIfDisposed();
        Counted<int> completion = new Counted<int>();
        return RunOperationAsync(() =>
        {
            ThrowIfDisposed();
            if (HasPendingData())
            {
                int count = m_pendingBuffers.Sum(buffer => buffer.Count) + m_currentChunk.Count;
                completion.SetResult(count);
            }
            else
            {
                completion.SetResult(0);
            }

            return TaskUtilities.CompletedTask;
        }, completion, WriteMode.Complete);
    }

    /// <summary>
    /// Starts the receive, send and inner nodes once. A second call, or a call after shutdown has
    /// begun, fails TryStart and throws. The actor node is not started here.
    /// </summary>
    public virtual void Start()
    {
        ThrowIfDisposed();
        if (!m_channelState.TryStart())
        {
            throw new InvalidOperationException("Could not start node. ");
        }

        m_receiveNode.Start();
        m_sendNode.Start();
        m_innerNode.Start();
        m_channelState.MarkStarted();
    }

    #endregion

    #region overrides

    /// <inheritdoc/>
    public override string ToString()
    {
        ThrowIfDisposed();
        return string.Format("Name: {0} - ReceiveNode name: {1} - SendNode name: {2} - ConnectionId: {3} - RequestId {4}",
            Name,
            ObjectStringExtensions.ToDisplayString(m_receiveNode),
            ObjectStringExtensions.ToDisplayString(m_sendNode),
            m_connectionId,
            m_requestId);
    }

    #endregion

    #region Protected Methods

    /// <summary> Sends a close-notify alert, or completes the given operation when the sending side is no longer open. </summary>
    protected async Task CompleteReceiveAsync(Counted<int> completion)
    {
        Counted<int> closeNotifyCompletion = m_channelState.CloseNotifyCompletion;
        try
        {
            // If the send side is already closed or the timeout path shut the send gate, no alert
            // is sent. Both the caller's completion and the shared close-notify completion resolve
            // to -1.
            if (!m_channelState.IsSendOpen || !m_channelState.SendGate.IsOpen)
            {
                completion.TrySetResult(ClosedResult);
                closeNotifyCompletion.TrySetResult(ClosedResult);
                return;
            }

            Tls13Result<InboundMessage> node = CreateMessageNode();
            InboundMessage message = CreateSendMessage(CreateAlertPayload(node.Error.Alert), Maybe<CipherSuiteDescriptor>.None, completion, CancellationToken.None);
            await PostMessageAsync(node, message).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Failures are put on both completions, because SendAsync with stopSend may be waiting
            // on the shared one.
            completion.TrySetException(e);
            closeNotifyCompletion.TrySetException(e);
        }
    }

    protected Tls13Result<InboundMessage> CreateMessageNode()
    {
        // Wraps the close-notify alert as an error result, so the send node receives the close as
        // a Tls13Error and not as data.
        return ObservableExtensions.CastToDeferred<InboundMessage>(new Tls13Error(CreateCloseNotifyAlert()));
    }

    /// <summary>
    /// Stops the send, receive and inner nodes once. TryComplete is shared with FaultDataFlow, so
    /// whichever runs first wins and the other returns.
    /// </summary>
    protected virtual void CompleteDataFlow()
    {
        ThrowIfDisposed();
        EnsureRunning();
        if (!m_channelState.TryComplete())
        {
            return;
        }

        StopNode(m_sendNode);
        StopNode(m_receiveNode);
        StopNode(m_innerNode);
    }

    protected virtual void FaultDataFlow(Exception exception)
    {
        ThrowIfDisposed();
        EnsureRunning();
        if (!m_channelState.TryComplete())
        {
            return;
        }

        // The fault is pushed into each node in turn; FaultNode invokes Fail through AsyncHelper.
        FaultNode(m_receiveNode, exception);
        FaultNode(m_sendNode, exception);
        FaultNode(m_innerNode, exception);
    }

    /// <summary>
    /// Tracked requests are cancelled by CancelPending and removed by HandleActorAsync when their
    /// result reaches the actor.
    /// </summary>
    protected virtual Task AddConnection(Cancellation connection)
    {
        m_connections.Add(connection);
        return TaskUtilities.CompletedTask;
    }

    protected virtual Task RemoveConnection(Cancellation connection)
    {
        m_connections.Remove(connection);
        return TaskUtilities.CompletedTask;
    }

    /// <summary>
    /// The request carries an empty buffer and its own CancellationTokenSource, so CancelPending
    /// can cancel it on its own.
    /// </summary>
    protected virtual ApplicationDataChannel CreateRequest()
    {
        CancellationTokenSource cancellation = new CancellationTokenSource();
        ByteSegment<byte> buffer = default(ByteSegment<byte>);
        return new ApplicationDataChannel(buffer, m_connectionId, NextRequestId(), cancellation);
    }

    protected virtual void EnqueueBuffer(ByteSegment<byte> buffer)
    {
        m_pendingBuffers.Enqueue(buffer);
    }

    /// <summary>
    /// Despite the name, this serves a read: it copies queued data into the buffer if any,
    /// otherwise it posts a receive request. Callers run it inside the actor.
    /// </summary>
    protected virtual async Task SendRecordAsync(ByteSegment<byte> buffer, Maybe<CipherSuiteDescriptor> keySchedule, Counted<int> completion, CancellationToken cancellationToken, TimeSpan timeout)
    {
        ThrowIfDisposed();
        EnsureDataAvailable();
        int received = ProcessReceivedBytes(buffer);
        // Queued data satisfies the read at once without a trip to the receive node, and
        // m_receivePending stays unchanged.
        if (received != 0)
        {
            completion.TrySetResult(received);
            return;
        }

        // An empty buffer copies nothing even when data is queued, so the receive state is checked
        // again before a new request is posted.
        if (buffer.IsEmpty && !ChannelState.IsReceiving)
        {
            m_channelState.ThrowIfNoData(Tls13Exception.Wrap);
        }

        SegmentBuffer request = CreateReceiveMessage(buffer, keySchedule, completion, cancellationToken, timeout);
        Tls13Result<SegmentBuffer> message = ObservableExtensions.ToDeferred<SegmentBuffer>(request);
        ISessionContext context = m_statusSelector(request);
        // The request is offered first. If the receive node rejects it, the read fails with
        // ReceiveNotAcceptedMessage.
        if (!m_receiveNode.TryExecute(message, context))
        {
            throw Tls13Exception.Wrap(new InvalidOperationException(ReceiveNotAcceptedMessage));
        }

        await PostToNodeAsync(message, context).ConfigureAwait(false);
        // The request is tracked before it executes, so CancelPending can reach it while it is
        // outstanding.
        await AddConnection(request).ConfigureAwait(false);
        await m_receiveNode.Execute(message, context).ConfigureAwait(false);
        // From here until ProcessPendingRequestsAsync runs, new reads are queued in
        // m_pendingWrites and do not post a second request.
        m_receivePending = true;
    }

    /// <summary>
    /// Runs the shutdown once and returns DisposedTask. Order: close, stop, cancel pending work
    /// inside the actor, complete the nodes, await the main task, drain the actor, then release
    /// buffers and keys.
    /// </summary>
    protected async Task<Task> GetDataFlowTaskAsync()
    {
        try
        {
            try
            {
                if (!m_channelState.TryBeginDispose())
                {
                    // A second call skips the sequence and shares the first call's DisposedTask.
                    return m_channelState.DisposedTask;
                }

                if (!m_channelState.IsStarted)
                {
                    m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Start was not called.");
                    // Unstarted nodes are started first, so the later Stop and Complete calls act
                    // on running nodes.
                    Start();
                }

                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Shutting down.");
                await AsyncHelper.InvokeAsync(CloseAsync).ConfigureAwait(false);
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Stopping communication.");
                m_channelState.Stop();
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Scheduling cancel.");
                // Cancellation runs as an actor operation, so it must be queued before the actor
                // node is run to completion below.
                await AsyncHelper.InvokeAsync(CancelPendingAsync).ConfigureAwait(false);
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Completing DataFlow.");
                AsyncHelper.Invoke(CompleteDataFlow);
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Awaiting DataFlow main task.");
                await AsyncHelper.InvokeAsync(m_dataFlowMainTask).ConfigureAwait(false);
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Completing actor node.");
                m_errorPropagation.TryReset();
                await AsyncHelper.InvokeAsync(m_actorNode.RunAsync).ConfigureAwait(false);
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Awaiting actor node.");
                await AsyncHelper.InvokeAsync(() => m_actorNode.Completion).ConfigureAwait(false);
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Releasing buffers.");
                // Buffers are released only after the actor has finished, so no operation can
                // still be copying from them.
                ReleaseBuffers();
                m_log.Write(LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Destroying schedule.");
                m_keySchedule.Switch(keySchedule =>
                {
                    // Both the clone and the original schedule are disposed.
                    keySchedule.Clone().Dispose();
                    keySchedule.Dispose();
                }, () => { });
            }
            catch (Exception e)
            {
                LogHelper.Write(m_log, LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Exception while disposing: {0}", new object[] { e });
                try
                {
                    // Errors during shutdown fault the nodes instead of escaping. A failure while
                    // faulting is only logged.
                    FaultDataFlow(e);
                }
                catch (Exception faultException)
                {
                    LogHelper.Write(m_log, LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Exception while setting faulted: {0}", new object[] { faultException });
                }
            }
        }
        finally
        {
            // DisposedTask is completed whichever way the sequence ends, so FlushAsync and later
            // callers are not left waiting.
            if (!m_channelState.DisposedTask.IsCompleted)
            {
                m_channelState.MarkDisposed();
            }
        }

        return m_channelState.DisposedTask;
    }

    /// <summary> Throws an exception if this object has already been disposed. </summary>
    protected void ThrowIfDisposed()
    {
        m_channelState.ThrowIfDisposed<TlsDataFlowChannel>(m_disposedMessage);
    }

    /// <summary> Throws an exception if the channel is not running. </summary>
    protected void EnsureRunning()
    {
        m_channelState.ThrowIfNotRunning(Tls13Exception.Wrap);
    }

    /// <summary> Throws an exception if the channel cannot accept new upper data. </summary>
    protected void EnsureAccepting()
    {
        m_channelState.ThrowIfNotAccepting(Tls13Exception.Wrap);
    }

    /// <summary> Throws an exception if no data is pending and no more data can be received. </summary>
    protected void EnsureDataAvailable()
    {
        if (HasPendingData())
        {
            return;
        }

        m_channelState.ThrowIfNoData(Tls13Exception.Wrap);
    }

    /// <summary>
    /// Maps one error result for a tracked request to an outcome: close acknowledged, receive
    /// closed for a retryable error, full fault, or drain and answer the peer's close. Any path
    /// that does not return early ends by recording the error on the request.
    /// </summary>
    protected virtual async Task HandleConnectionErrorAsync(Tls13Error actorError, Cancellation connection)
    {
        Exception exception = null;
        try
        {
            LogHelper.Write(m_log, LogLevel.Verbose, "TLS", "TlsDataFlowChannel - An exception occurred: {0}", new object[] { actorError });
            Exception error = StepExtensions.ToTlsException(actorError, connection);
            bool isCloseNotify = StepExtensions.IsCloseNotify(actorError);
            // Only a close-notify on an Exponential-mode request counts as acknowledging the
            // close: the send side closes and the request gets -1.
            if (IsCloseAcknowledged(connection, isCloseNotify))
            {
                m_channelState.MarkSendClosed();
                connection.Record(-1);
                return;
            }

            if (StepExtensions.IsTimeout(actorError))
            {
                // After a timeout the send gate is shut, so a later CompleteReceiveAsync will not
                // try to send an alert.
                m_channelState.SendGate.Close();
            }

            if (StepExtensions.IsRetryable(actorError))
            {
                // A retryable error closes only the receive side and completes the request with 0.
                m_channelState.MarkReceiveClosed();
                connection.Record(0);
                return;
            }

            if (!StepExtensions.IsCancelledFailure(actorError, connection) && !isCloseNotify)
            {
                // A real failure, neither a cancellation nor a close-notify, invalidates the whole
                // channel.
                await FaultAsync(error, connection.Completion).ConfigureAwait(false);
            }
            else if (connection.Mode == RetryMode.Linear)
            {
                if (!isCloseNotify)
                {
                    await ProcessPendingRequestsAsync().ConfigureAwait(false);
                }
                else
                {
                    // On a peer close-notify the receive side closes and, if no close is under
                    // way, a close-notify is sent back. Default mode keeps this call from waiting
                    // on that queued operation's completion.
                    m_channelState.MarkReceiveClosed();
                    Counted<int> completion = new Counted<int>();
                    if (m_channelState.TryBeginClose())
                    {
                        await RunOperationAsync(() => CompleteReceiveAsync(completion), completion, WriteMode.Default).ConfigureAwait(false);
                    }

                    connection.Record(0);
                }
            }

            connection.Record(error);
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            await FaultAsync(exception, connection.Completion).ConfigureAwait(false);
            connection.Record(exception);
        }
    }

    /// <summary>
    /// Posts an operation to the actor. In Complete mode the result is the given completion. In
    /// Default mode it is 0 once the actor has taken the operation. A rejected operation is
    /// reported to the message handler, then thrown wrapped.
    /// </summary>
    protected virtual async Task<int> RunOperationAsync(AsyncActionWrapper operation, Counted<int> completion, WriteMode mode)
    {
        if (!m_actorNode.TryExecute((Tls13Result<ChannelMessage>)(ChannelMessage)operation, new DefaultContext()))
        {
            // A faulted actor passes on its own exception, so callers see why the channel stopped
            // and not a generic error.
            Exception exception = m_actorNode.Completion.IsFaulted ? m_actorNode.Completion.Exception : new InvalidOperationException();
            Tls13Exception wrapped = Tls13Exception.Wrap(exception);
            await m_messageHandler((Tls13Error)(Exception)wrapped, DefaultContext.Instance).ConfigureAwait(false);
            throw wrapped;
        }

        await m_actorNode.Execute((Tls13Result<ChannelMessage>)(ChannelMessage)operation, new DefaultContext()).ConfigureAwait(false);
        Task<int> resultTask = mode == WriteMode.Default ? TaskUtilities.ZeroTask : completion.Task;
        return await resultTask.ConfigureAwait(false);
    }

    protected virtual Task<int> RunOperationAsync(Func<Task> action, Counted<int> completion, WriteMode mode)
    {
        return RunOperationAsync(new AsyncActionWrapper(action), completion, mode);
    }

    /// <summary>
    /// With no completion supplied, the operation's own Throttle is used. ProcessSendOperationAsync
    /// faults it if the operation throws.
    /// </summary>
    protected virtual Task<int> RunOperationAsync(Func<Task> action, WriteMode mode)
    {
        AsyncActionWrapper operation = new AsyncActionWrapper(action);
        return RunOperationAsync(operation, operation.Throttle, mode);
    }

    /// <summary>
    /// Builds the send request and hands it to the send node. An empty payload is rejected here;
    /// callers that allow empty data return earlier.
    /// </summary>
    protected virtual async Task SendMessageAsync(PayloadEnvelope sendDataInfo, Maybe<CipherSuiteDescriptor> keySchedule, Counted<int> completion, CancellationToken cancellationToken)
    {
        ThrowIfDisposed();
        EnsureAccepting();
        if (sendDataInfo == null)
            throw new ArgumentNullException(nameof(sendDataInfo));

        ByteSegment<byte> buffer = sendDataInfo.Payload;
        if (buffer.IsEmpty)
            throw new ArgumentException("data");

        InboundMessage sendMessage = CreateSendMessage(sendDataInfo, keySchedule, completion, cancellationToken);
        Tls13Result<InboundMessage> sendNodeMessage = ObservableExtensions.ToDeferred<InboundMessage>(sendMessage);
        await PostMessageAsync(sendNodeMessage, sendMessage).ConfigureAwait(false);
    }

    /// <summary>
    /// Offers, logs, tracks and executes, in that order. The request is tracked before Execute so
    /// CancelPending can reach it while the send node holds it.
    /// </summary>
    protected async Task PostMessageAsync(Tls13Result<InboundMessage> node, InboundMessage message)
    {
        ISessionContext status = m_statusSelector(message);
        if (!m_sendNode.TryExecute(node, status))
        {
            throw Tls13Exception.Wrap(new InvalidOperationException(SendNotAcceptedMessage));
        }

        await PostToNodeAsync(node, status).ConfigureAwait(false);
        await AddConnection(message).ConfigureAwait(false);
        await m_sendNode.Execute(node, status).ConfigureAwait(false);
    }

    /// <summary>
    /// Each request gets a new id, a token linked to the caller's token and a channel-owned source,
    /// and the configured write timeout.
    /// </summary>
    protected virtual InboundMessage CreateSendMessage(PayloadEnvelope sendDataInfo, Maybe<CipherSuiteDescriptor> keySchedule, Counted<int> completion, CancellationToken cancellationToken)
    {
        int requestId = NextRequestId();
        LinkedCancellation cancellation = CreateLinkedCancellation(cancellationToken);
        InboundMessage message = new InboundMessage(sendDataInfo, m_connectionId, requestId, keySchedule, completion, cancellation.InternalCts.Token, cancellation.DataFlowCts, m_timeouts.WriteTimeout);
        return message;
    }

    /// <summary>
    /// The message dispatches itself back into this channel. A failure faults the channel and is
    /// rethrown, so HandleActorAsync also records it on the request.
    /// </summary>
    protected virtual async Task HandleActorMessageAsync(ChannelMessage actorMessage)
    {
        Exception exception = null;
        try
        {
            await actorMessage.Accept(this).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            await FaultAsync(exception, Maybe<Counted<int>>.None).ConfigureAwait(false);
            throw Tls13Exception.Wrap(exception);
        }
    }

    /// <summary> Copies pending received data into the target buffer and returns the number of bytes copied. </summary>
    protected virtual int ProcessReceivedBytes(ByteSegment<byte> buffer)
    {
        int total = 0;
        ByteSegment<byte> target = buffer;
        while (!target.IsEmpty && HasPendingData())
        {
            if (m_currentChunk.IsEmpty)
            {
                // Both fields point at the new segment. The chunk is sliced as bytes are read,
                // while the buffer stays whole for release.
                m_currentChunk = m_currentBuffer = m_pendingBuffers.Dequeue();
            }

            int count = Math.Min(target.Count, m_currentChunk.Count);
            ByteSegment<byte> source = m_currentChunk.Slice(0, count);
            source.CopyTo(target);
            total = total + count;
            target = target.Slice(count);
            m_currentChunk = m_currentChunk.Slice(count);
            // An empty queued segment is released here too, since its count of 0 leaves the chunk
            // empty on the first pass.
            if (m_currentChunk.IsEmpty)
            {
                ByteBufferExtensions.ReleaseChunk(m_currentBuffer);
                m_currentBuffer = ByteSegment<byte>.Empty;
            }
        }

        return total;
    }

    protected virtual int NextRequestId()
    {
        return Interlocked.Increment(ref m_requestId);
    }

    protected virtual SegmentBuffer CreateReceiveMessage(ByteSegment<byte> buffer, Maybe<CipherSuiteDescriptor> keySchedule, Counted<int> completion, CancellationToken cancellationToken, TimeSpan timeout)
    {
        int requestId = NextRequestId();
        LinkedCancellation cancellation = CreateLinkedCancellation(cancellationToken);
        // The timeout is passed in whole milliseconds, truncated by the int cast.
        SegmentBuffer request = new SegmentBuffer(buffer, m_connectionId, requestId, keySchedule, completion, cancellation.InternalCts.Token, cancellation.DataFlowCts, (int)timeout.TotalMilliseconds);
        return request;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// True only when the request is ready, nothing has been counted yet and data is queued. The
    /// caller then records 1 to signal data instead of copying it.
    /// </summary>
    private bool CanSignalDataAvailable(SegmentBuffer request, int result)
    {
        if (!request.IsReady || result != 0)
        {
            return false;
        }

        return HasPendingData();
    }

    private static int GetCompletionResult(SegmentBuffer request)
    {
        if (!request.HasPayload)
        {
            return ClosedResult;
        }

        return DataResult;
    }

    /// <summary>
    /// Node failures are turned into internal-error results and posted back into the actor, so they
    /// reach HandleConnectionErrorAsync like any other error.
    /// </summary>
    private async Task OnNodeErrorAsync(Exception exception)
    {
        await m_actorNode.Execute((Tls13Result<ChannelMessage>)Tls13Error.InternalErrorFromException((Maybe<Exception>)exception), DefaultContext.Instance).ConfigureAwait(false);
    }

    /// <summary>
    /// Entry point for every actor message. The request comes from the context's policy. If it
    /// already has a result the message is dropped; otherwise it stops being tracked and the
    /// message is dispatched by kind.
    /// </summary>
    private async Task HandleActorAsync(Tls13Result<ChannelMessage> message, ISessionContext status)
    {
        Exception exception = null;
        Cancellation connection = status.Policy as Cancellation;
        try
        {
            if (connection.ResultTask.IsCompleted)
            {
                return;
            }

            await RemoveConnection(connection).ConfigureAwait(false);
            await message.Match<Task>(error => HandleConnectionErrorAsync(error, connection), HandleActorMessageAsync).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            await FaultAsync(exception, connection.Completion).ConfigureAwait(false);
            connection.Record(exception);
        }
    }

    /// <summary>
    /// Only a close-notify on an Exponential-mode request qualifies.
    /// </summary>
    private static bool IsCloseAcknowledged(IRetryPolicy policy, bool isCloseNotify)
    {
        if (isCloseNotify)
        {
            return policy.Mode == RetryMode.Exponential;
        }

        return false;
    }

    /// <summary>
    /// Forwards a copy of each request to the inner node. Its failures are swallowed, so they
    /// cannot block a send or receive.
    /// </summary>
    private async Task PostToNodeAsync(object message, ISessionContext status)
    {
        try
        {
            await m_innerNode.Execute(message, status).ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The channel-owned source lets CancelPending cancel a request even when the caller passed
    /// CancellationToken.None.
    /// </summary>
    private static LinkedCancellation CreateLinkedCancellation(CancellationToken cancellationToken)
    {
        CancellationTokenSource dataFlowCts = new CancellationTokenSource();
        CancellationTokenSource internalCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, dataFlowCts.Token);
        return new LinkedCancellation(dataFlowCts, internalCts);
    }

    /// <summary>
    /// Runs CancelPending inside the actor, so clearing the queues cannot interleave with an
    /// operation that uses them.
    /// </summary>
    private async Task CancelPendingAsync()
    {
        await RunOperationAsync(() =>
        {
            CancelPending();
            return TaskUtilities.CompletedTask;
        }, WriteMode.Complete).ConfigureAwait(false);
    }

    /// <summary>
    /// Tears the channel down after a failure. It stops and cancels work, logging any error there,
    /// then marks it closed, faults the nodes and reports the exception to the message handler.
    /// </summary>
    private async Task InvalidateAsync(Exception exception)
    {
        try
        {
            try
            {
                m_channelState.Stop();
                CancelPending();
            }
            catch (Exception e)
            {
                LogHelper.Write(m_log, LogLevel.Verbose, "TLS", "TlsDataFlowChannel - Exception while invalidating channel: {0}", new object[] { e });
            }
        }
        finally
        {
            m_channelState.MarkClosed();
            FaultDataFlow(exception);
        }

        await m_messageHandler((Tls13Error)exception, DefaultContext.Instance).ConfigureAwait(false);
    }

    private static void FaultNode(IOperation node, Exception exception)
    {
        AsyncHelper.Invoke(() => node.Fail(exception));
    }

    private static void StopNode(IOperation node)
    {
        AsyncHelper.Invoke(node.Stop);
    }

    /// <summary>
    /// A failure in any single request invalidates the whole channel. The request's completion,
    /// when given, then gets the wrapped failure.
    /// </summary>
    private async Task FaultAsync(Exception exception, Maybe<Counted<int>> completion)
    {
        LogHelper.Write(m_log, LogLevel.Verbose, "TLS", "TlsDataFlowChannel - An exception occurred: {0}", new object[] { exception });
        Tls13Exception failure = Tls13Exception.FromException(exception);
        await InvalidateAsync(exception).ConfigureAwait(false);
        completion.Switch(pending => pending.TrySetException(failure), () => { });
    }

    /// <summary>
    /// Queued reads are cancelled and each tracked request's source is cancelled; then both
    /// collections are cleared.
    /// </summary>
    private void CancelPending()
    {
        ArrayUtils.ForEach(m_pendingWrites, request => request.Count.TrySetCanceled());
        ArrayUtils.ForEach(m_connections, connection => connection.CancellationSource.Cancel());
        m_pendingWrites.Clear();
        m_connections.Clear();
    }

    /// <summary>
    /// Replays queued reads after the receive slot frees up. It stops as soon as one of them posts
    /// a new receive request, which sets m_receivePending again.
    /// </summary>
    private async Task ProcessPendingRequestsAsync()
    {
        Counted<int> completion = null;
        Exception exception = null;
        try
        {
            m_receivePending = false;
            while (!m_receivePending && m_pendingWrites.Count != 0)
            {
                WriteRequest pendingSend = m_pendingWrites.Dequeue();
                completion = pendingSend.Count;
                // Reads already completed, for example cancelled by CancelPending, are skipped.
                if (completion.Task.IsCompleted)
                {
                    continue;
                }

                await SendRecordAsync(pendingSend.Buffer, m_keySchedule, pendingSend.Count, pendingSend.CancelToken, pendingSend.Timeout).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            // The channel is faulted with the completion of the read that was being replayed when
            // the failure occurred.
            await FaultAsync(exception, (Maybe<Counted<int>>)completion).ConfigureAwait(false);
        }
    }

    private static bool IsNotReady(IRetryPolicy policy)
    {
        return !policy.IsReady;
    }

    /// <summary>
    /// Runs a read inside the actor. If a receive request is already outstanding it is queued;
    /// otherwise it is served from buffered data or posted.
    /// </summary>
    private Task<int> ReceiveCoreAsync(ByteSegment<byte> buffer, WriteMode mode, CancellationToken cancellationToken, TimeSpan timeout)
    {
        Counted<int> completion = new Counted<int>();
        return RunOperationAsync(() =>
        {
            try
            {
                ThrowIfDisposed();
                EnsureDataAvailable();
                if (m_receivePending)
                {
                    WriteRequest request = new WriteRequest(buffer, completion, cancellationToken, timeout);
                    m_pendingWrites.Enqueue(request);
                    return TaskUtilities.CompletedTask;
                }

                Maybe<CipherSuiteDescriptor> keySchedule = m_keySchedule;
                return SendRecordAsync(buffer, keySchedule, completion, cancellationToken, timeout);
            }
            catch (Exception e)
            {
                completion.TrySetException(e);
                throw;
            }
        }, completion, mode);
    }

    /// <summary>
    /// True while the current chunk has bytes or any segment is queued, even an empty one.
    /// </summary>
    private bool HasPendingData()
    {
        if (m_currentChunk.IsEmpty)
        {
            return m_pendingBuffers.Count > 0;
        }

        return true;
    }

    /// <summary>
    /// Alert records carry no application bytes, only the alert, which defaults to a newly built
    /// close-notify.
    /// </summary>
    private static PayloadEnvelope CreateAlertPayload(Maybe<TlsAlert> alert)
    {
        return new PayloadEnvelope(ByteSegment<byte>.Empty, ContentType2.Alert2, alert.ValueOr(CreateCloseNotifyAlert));
    }

    /// <summary>
    /// Frees the partly read segment and then every queued one. Called only at the end of shutdown.
    /// </summary>
    private void ReleaseBuffers()
    {
        ByteBufferExtensions.ReleaseChunk(m_currentBuffer);
        while (m_pendingBuffers.Count > 0)
        {
            ByteSegment<byte> buffer = m_pendingBuffers.Dequeue();
            ByteBufferExtensions.ReleaseChunk(buffer);
        }
    }

    private static TlsAlert CreateCloseNotifyAlert()
    {
        return new TlsAlert(StatusCode2.Warning, MessageKind.Unknown);
    }

    #endregion

    #region Nested types

    /// <summary>
    /// Pairs the channel-owned source with the token source linked to it and to the caller's token.
    /// Cancelling DataFlowCts also cancels InternalCts's token.
    /// </summary>
    private struct LinkedCancellation
    {
        public LinkedCancellation(CancellationTokenSource dataFlowCts, CancellationTokenSource internalCts)
            : this()
        {
            if (dataFlowCts == null)
            {
                throw new ArgumentNullException(nameof(dataFlowCts));
            }

            InternalCts = internalCts;
            DataFlowCts = dataFlowCts;
        }

        public CancellationTokenSource DataFlowCts { get; private set; }

        public CancellationTokenSource InternalCts { get; private set; }
    }

    #endregion
}
