/*
 * Builds one TLS 1.3 channel per call by wiring a graph of pipeline stages between a lower-layer
 * channel and a duplex channel returned to the caller. Inbound bytes are read, cut into records
 * and validated, then branched by predicates into handshake, alert, change-cipher-spec and
 * application-data paths; handshake messages drive a per-connection session and outgoing state
 * transitions. Outbound data is serialized into records, written to the lower channel, and its
 * byte counts are reported as channel messages. The serializers, deserializers, alert reader and
 * writer, session table and state store belong to the factory and are shared by every channel it
 * creates, while the session, handshake state and all stages are per call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rebex;
using Rebex.Net.Tls13.DataFlow;

/// <summary>
/// Acts as the connection factory and, through FlushAsync, as the owner that disposes the shared
/// session table.
/// </summary>
internal class TlsHandshakeChannel : IConnectionFactory, IFlushable
{
    #region Private fields

    /// <summary>
    /// Text assigned to each stage's Label; the four error-handler stages share one label and two
    /// stages share DowngradeTls, so labels do not identify a single stage.
    /// </summary>
    private const string ErrorHandlerName = "Error_Handler";
    private const string ReceiveChannelName = "Receive_Channel";
    private const string ReceiveProxyName = "Receive_proxy";
    private const string SendChannelName = "Send_Channel";
    private const string RecordSerializerName = "Record_Serializer";

    private const string RecordDeserializerName = "Record_Deserializer";
    private const string RecordFragmentName = "Record_Fragment";

    //this transform node check AlertData object and converts it to ChannelMessage
    private const string AlertData2ChannelMessageTransformName = "AlertData2ChannelMessage";
    private const string AppData2ChannelMessageTransformName = "AppData2ChannelMessage";

    private const string HandshakeFragmentName = "Handshake_Fragment";
    private const string HandshakeDeserializerName = "Handshake_Deserializer";

    private const string ProcessHandshakeMessageName = "Process_Handshake_Message";
    private const string HandshakeMessage2ChannelMessageTransformName = "Handshake2ChannelMessage";
    private const string SendHandshakeMessageName = "Send_Handshake_Message";

    private const string ValidateFullRecordName = "Validate_Full_Record";
    private const string ValidateRecordFragmentName = "Validate_Record_Fragment";

    private const string AlertDeserializerName = "Alert_Deserializer";

    private const string ChangeCipherSpecNodeCompatibilityName = "ChangeCipherSpecNode (Compatibility layer)";
    private const string CreateDataChannelSendNMessageName = "CreateDataChannelSendNMessage";

    private const string LoggerName = "Logger";

    private const string DowngradeTls = "DowngradeTls";

    /// <summary>
    /// These readers, writers and (de)serializers are created once in the constructor and handed to
    /// every channel this instance builds.
    /// </summary>
    private readonly AlertReader m_alertReader;
    private readonly AlertWriter m_alertWriter;
    /// <summary>
    /// Supplies a session per connection in CreateTlsChannel and is disposed by DisposeCoreAsync.
    /// </summary>
    private readonly ISessionTable m_handshakeConnectionStateFactory;
    private readonly ContentTypeHandler m_messageDeserializer;
    private readonly TlsRecordDeserializer m_recordDeserializer;
    private readonly TlsRecordSerializer m_recordSerializer;
    /// <summary>
    /// Set only by FlushAsync; once true, ThrowIfDisposed makes CreateTlsChannel throw.
    /// </summary>
    private bool isCalledClose;
    /// <summary>
    /// Typed as HandshakeStateStore but holds a StateTransitionValidator, passed to each
    /// connection's handshake transition stage.
    /// </summary>
    private readonly HandshakeStateStore m_stateStore;
    #endregion

    #region Constructor
    /// <summary>
    /// Throws on a null table before building any member, so a constructed instance always has a
    /// session table.
    /// </summary>
    public TlsHandshakeChannel(ISessionTable stateFactory)
    {
        if (stateFactory == null)
        {
            {
                throw new ArgumentNullException("handshakeConnectionStateFactory");
            }
        }
        m_recordSerializer = new TlsRecordSerializer();
        m_recordDeserializer = new TlsRecordDeserializer();
        m_handshakeConnectionStateFactory = stateFactory;
        // The content-type deserializer registry is built once here rather than per connection.
        m_messageDeserializer = CreateMessageDeserializer();
        m_alertReader = new AlertReader();
        m_alertWriter = new AlertWriter();
        m_stateStore = new StateTransitionValidator();
    }
    #endregion

    #region Static

    /// <summary>
    /// Returns the same shared instance on every call, so all its callers share one session table
    /// and one set of (de)serializers.
    /// </summary>
    public static IConnectionFactory Instance { get { return TLS13_CONST; } }

    private static readonly IConnectionFactory TLS13_CONST = new TlsHandshakeChannel(new HandshakeStateMachine());
    #endregion

    public DuplexChannel CreateTlsChannel(ChannelBase lowerLayerChannel, int connectionId, ILogSink log,
        HandshakeSettings2 channelSettings)
    {
        ThrowIfDisposed();
        if (lowerLayerChannel == null)
        {
            {
                throw new ArgumentNullException("lowerLayerChannel");
            }
        }
        if (log == null)
        {
            {
                throw new ArgumentNullException("log");
            }
        }
        if (channelSettings == null)
        {
            {
                throw new ArgumentNullException("channelSettings");
            }
        }
        // Each Bind fixes the leading argument, as the delegate types show: connectionId, then
        // "TLS 1.3", then log, leaving a factory that needs only an IRetryPolicy to make a session
        // context.
        Func<int, string, ILogSink, IRetryPolicy, ISessionContext> createContext = ConnectionTrace.Create;
        Func<IRetryPolicy, ISessionContext> contextFactory =
            AsyncHelper.Bind(AsyncHelper.Bind(AsyncHelper.Bind(createContext, connectionId), "TLS 1.3"), log);
        IPipelineStage<object, Unit> LogNode =
            NodeFactory.CreateNodeWithContext<object>(RequestLogger.CreateLogger(log), OpenState.Reading);
        LogNode.Label = LoggerName;
        // One session per connection, consumed by the handshake transition stage below.
        IMessageTree stateMachine = m_handshakeConnectionStateFactory.CreateSession(connectionId, log);
        // The only stage that reads from the lower-layer channel; both its own output and buffered
        // fragments flow on into record deserialization.
        IPipelineStage<Tls13Result<SegmentBuffer>, Tls13Result<ByteSegment<byte>>> moveBytes =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<SegmentBuffer, ByteSegment<byte>, ReceiveBuffering.ReceiveRequest>(
                ReceiveBuffering.CreateReceiveHandler(lowerLayerChannel));
        moveBytes.Label = ReceiveChannelName;
        // Uses an empty reader instead of the lower channel, so data routed here re-enters record
        // deserialization without a new network read; it is also handed to the channel
        // configuration.
        IPipelineStage<Tls13Result<SegmentBuffer>, Tls13Result<ByteSegment<byte>>> noOperationMoveBytes =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<SegmentBuffer, ByteSegment<byte>>(
                EmptyReaderFactory.GetEmptyReader());
        noOperationMoveBytes.Label = ReceiveProxyName;
        // Writes serialized records to the lower channel and yields an int, which the errorSource
        // stage then receives.
        IPipelineStage<Tls13Result<InboundMessage>, Tls13Result<int>> sendBytes =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<InboundMessage, int>(
                SendChannelAdapter.CreateSendFunc(lowerLayerChannel));
        sendBytes.Label = SendChannelName;
        // Entry point for outgoing data: given to the channel configuration and attached to
        // sendBytes during wiring.
        IPipelineStage<Tls13Result<InboundMessage>, Tls13Result<InboundMessage>> prepareRecordFromTlsData =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<InboundMessage, InboundMessage>(
                TlsRecordSending.CreateRecordSender(m_recordSerializer, channelSettings, log));
        prepareRecordFromTlsData.Label = RecordSerializerName;
        IPipelineStage<Tls13Result<ByteSegment<byte>>, Tls13Result<DeserializeRecordResult>> deserializeRecord =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<ByteSegment<byte>, DeserializeRecordResult, DeserializeRecordResult>(
                RecordDecoding.CreateDeserializeHandler(m_recordDeserializer, log));
        deserializeRecord.Label = RecordDeserializerName;
        // Accepts only results passing ConnectionHandlers.IsCompleteRecord; its output is attached
        // back to moveBytes, forming a read loop.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<SegmentBuffer>> recordFragment =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<DeserializeRecordResult, SegmentBuffer, Unit>(
                ConnectionHandlers.GetHandshakeHandler(), ConnectionHandlers.IsCompleteRecord);
        recordFragment.Label = RecordFragmentName;

        // Both start null and are captured by closures; the closures read them when invoked, not
        // when created.
        Task allNodesTask = null;
        TlsHandshakeController receiveController = null;
        // Resolves receiveController lazily, which breaks the cycle: the channel needs the error
        // sender, the error sender needs the controller, and the controller needs the channel.
        IPipelineStage<Tls13Result<StateTransition>, Unit> deferredController =
            NodeFactory.CreateDeferredNode<Tls13Result<StateTransition>, Unit>(() => receiveController);
        // Binding the deferred controller into the factory gives a function that routes each
        // Tls13Error into the handshake controller.
        Func<Tls13Error, ISessionContext, Task> sendErrorAlertMessage =
            AsyncHelper.Bind(CreateErrorHandlerFactory(log), deferredController);
        // allNodesTask is passed as a lambda because the task is only assigned after all stages
        // exist.
        TlsDataFlowChannel channel = TlsDataFlowNodeFactory.CreateTlsDataFlowChannelNode(
            new ChannelConfiguration(connectionId, noOperationMoveBytes, prepareRecordFromTlsData, LogNode,
                () => allNodesTask, contextFactory, sendErrorAlertMessage, channelSettings, log));
        // Only results passing IsNotFailed reach the transition, which uses this connection's
        // session, the shared session table and the state store.
        IPipelineStage<Tls13Result<HandshakeMessage>, Tls13Result<StateTransition>> processHandshake =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<HandshakeMessage, StateTransition, IMessageTree>(
                HandshakeStateTransition.CreateTransition(stateMachine, m_handshakeConnectionStateFactory, m_stateStore),
                HandshakeStateTransition.IsNotFailed);
        processHandshake.Label = ProcessHandshakeMessageName;
        // From here on, deferredController and the Closing check in validateFullRecord see a real
        // controller; invoking either earlier would find null.
        receiveController = TlsDataFlowNodeFactory.CreateHandshakeControllerNode(channel, processHandshake);

        IPipelineStage<Tls13Result<TlsAlert>, Tls13Result<ChannelMessage>> createAlertMessage =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<TlsAlert, ChannelMessage>(
                ChannelHandlers.GetMessageTaskFactory());
        createAlertMessage.Label = AlertData2ChannelMessageTransformName;
        // Alert path: records matching TlsAlertProcessor.MatchesRecord are decoded, pass
        // errorHandlerAlert, and become channel messages.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<TlsAlert>> deserializeAlertRecord =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<DeserializeRecordResult, TlsAlert>(
                TlsAlertProcessor.CreateRecordHandler(m_alertReader, log), TlsAlertProcessor.MatchesRecord);
        deserializeAlertRecord.Label = AlertDeserializerName;
        // Application-data path: fed only by errorHandlerChess and emits channel messages to the
        // channel's events.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<ChannelMessage>> createAppDataChannelMessage =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<DeserializeRecordResult, ChannelMessage, Unit>(
                ChannelHandlers.GetSendFactory(), ChannelHandlers.MatchesResult);
        createAppDataChannelMessage.Label = AppData2ChannelMessageTransformName;
        // Gated by IsCloseMessage; its output goes to noOperationMoveBytes and so back into record
        // deserialization.
        IPipelineStage<Tls13Result<HandshakeMessage>, Tls13Result<SegmentBuffer>> handshakeFragment =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<HandshakeMessage, SegmentBuffer, Unit>(
                ConnectionHandlers.GetAlertHandler(), ConnectionHandlers.IsCloseMessage);
        handshakeFragment.Label = HandshakeFragmentName;
        // Handshake records matching MatchesHandshake are decoded and fanned out to both
        // handshakeFragment and downgradeNode.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<HandshakeMessage>> deserializeHandshakeRecord =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<DeserializeRecordResult, HandshakeMessage, DeserializationResult<HandshakeMessage>>(
                TlsMessageFlow.CreateReader(m_messageDeserializer, log), TlsMessageFlow.MatchesHandshake);
        deserializeHandshakeRecord.Label = HandshakeDeserializerName;
        // Sends state transitions through the channel, then passes them to both
        // errorHandlerHandshake and receiveController.
        IPipelineStage<Tls13Result<StateTransition>, Tls13Result<StateTransition>> sendHandshakeRecord =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<StateTransition, StateTransition, OutgoingMessageSender.SendState>(
                OutgoingMessageSender.CreateSender(channel));
        sendHandshakeRecord.Label = SendHandshakeMessageName;
        IPipelineStage<Tls13Result<StateTransition>, Tls13Result<ChannelMessage>> serializeHandshakeMessageToChannelMessage =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<StateTransition, ChannelMessage, Unit>(
                ChannelHandlers.GetReceiveFactory());
        serializeHandshakeMessageToChannelMessage.Label = HandshakeMessage2ChannelMessageTransformName;
        // The lambda reads receiveController.Closing on each call, so the validator sees the
        // controller's current closing state.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<DeserializeRecordResult>> validateFullRecord =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<DeserializeRecordResult, DeserializeRecordResult, DeserializeRecordResult>(
                RecordValidator.CreateHandshakeValidator(() => receiveController.Closing),
                RecordValidator.IsHandshakeRecordPresent);
        validateFullRecord.Label = ValidateFullRecordName;
        // Passes records through unchanged; only the IsChangeCipherSpecAllowed predicate decides
        // which records enter here.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<DeserializeRecordResult>> verifyFragmentInRecord =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<DeserializeRecordResult, DeserializeRecordResult>(
                RecordValidator.GetIdentityValidator(), RecordValidator.IsChangeCipherSpecAllowed);
        verifyFragmentInRecord.Label = ValidateRecordFragmentName;

        // All four error-handler stages share the channel, error sender, alert writer and log and
        // differ only in payload type.
        IPipelineStage<Tls13Result<TlsAlert>, Tls13Result<TlsAlert>> errorHandlerAlert =
            NodeFactory.CreateChainedContextNode<Tls13Result<TlsAlert>, Tls13Result<TlsAlert>, Unit>(
                TlsConnectionHandler.CreateConnectionHandler<TlsAlert>(channel, sendErrorAlertMessage, m_alertWriter, log),
                OpenState.Reading);
        errorHandlerAlert.Label = ErrorHandlerName;
        IPipelineStage<Tls13Result<StateTransition>, Tls13Result<StateTransition>> errorHandlerHandshake =
            NodeFactory.CreateChainedContextNode<Tls13Result<StateTransition>, Tls13Result<StateTransition>, Unit>(
                TlsConnectionHandler.CreateConnectionHandler<StateTransition>(channel, sendErrorAlertMessage, m_alertWriter, log),
                OpenState.Reading);
        errorHandlerHandshake.Label = ErrorHandlerName;
        // The only error handler with a predicate: IsErrorOrApplicationData limits it to failed
        // results and successful application data.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<DeserializeRecordResult>> errorHandlerChess =
            NodeFactory.CreateChainedContextNodeWithPredicate<Tls13Result<DeserializeRecordResult>, Tls13Result<DeserializeRecordResult>, Unit>(
                TlsConnectionHandler.CreateConnectionHandler<DeserializeRecordResult>(channel, sendErrorAlertMessage, m_alertWriter, log),
                OpenState.Reading, IsErrorOrApplicationData);
        errorHandlerChess.Label = ErrorHandlerName;
        // Receives the byte counts from sendBytes before they are turned into channel messages.
        IPipelineStage<Tls13Result<int>, Tls13Result<int>> errorSource =
            NodeFactory.CreateChainedContextNode<Tls13Result<int>, Tls13Result<int>, Unit>(
                TlsConnectionHandler.CreateConnectionHandler<int>(channel, sendErrorAlertMessage, m_alertWriter, log),
                OpenState.Reading);
        errorSource.Label = ErrorHandlerName;

        // Change-cipher-spec records matching IsChangeCipherSpec are converted back to bytes and
        // attached again to deserializeRecord.
        IPipelineStage<Tls13Result<DeserializeRecordResult>, Tls13Result<ByteSegment<byte>>> acceptCcsandAlertFragment2TemplateTransformer =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<DeserializeRecordResult, ByteSegment<byte>>(
                CipherSpecHandlers.CreateChangeCipherSpecHandler(log), CipherSpecHandlers.IsChangeCipherSpec);
        acceptCcsandAlertFragment2TemplateTransformer.Label =
            ChangeCipherSpecNodeCompatibilityName;
        // One handshake state per connection, shared by the ServerHello handler and the
        // certificate handler so the later stage can use what the earlier one recorded.
        HandshakeState handshakeState = new HandshakeState();
        IPipelineStage<Tls13Result<HandshakeMessage>, Tls13Result<HandshakeMessage>> downgradeNode =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<HandshakeMessage, HandshakeMessage, Unit>(
                HandshakeMessageHandlers.CreateServerHelloHandler(handshakeState), HandshakeStateTransition.IsNotFailed);
        IPipelineStage<Tls13Result<StateTransition>, Tls13Result<StateTransition>> validateData =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<StateTransition, StateTransition, Unit>(
                HandshakeMessageHandlers.CreateCertificateHandler(handshakeState));
        downgradeNode.Label = DowngradeTls;
        validateData.Label = DowngradeTls;
        // Turns send counts that passed errorSource into channel messages.
        IPipelineStage<Tls13Result<int>, Tls13Result<ChannelMessage>> createDataChannelSendNMessage =
            TlsDataFlowNodeFactory.CreateTlsTransformNode<int, ChannelMessage, Unit>(
                TlsLogging.CreateRecordHandler(log));
        createDataChannelSendNMessage.Label = CreateDataChannelSendNMessageName;

        sendBytes.Attach(errorSource);
        // The lambda given to the channel configuration returns this task; invoked before this
        // assignment it would yield null. It completes when the controller and the five listed
        // stages complete.
        allNodesTask = TaskUtilities.WhenAll(new Task[]
        {
            receiveController.Completion,
            createAlertMessage.Completion,
            createAppDataChannelMessage.Completion,
            serializeHandshakeMessageToChannelMessage.Completion,
            createDataChannelSendNMessage.Completion,
            LogNode.Completion
        });

        // Both the network reader and the empty reader feed the same deserializer, and each
        // decoded record fans out to the two validators.
        noOperationMoveBytes.Attach(deserializeRecord);
        moveBytes.Attach(deserializeRecord);
        deserializeRecord.Attach(validateFullRecord);
        deserializeRecord.Attach(verifyFragmentInRecord);
        // Each validator fans out to every content-type branch; the branch predicates decide which
        // stage takes a given record.
        validateFullRecord.Attach(deserializeHandshakeRecord);
        validateFullRecord.Attach(errorHandlerChess);
        validateFullRecord.Attach(deserializeAlertRecord);
        validateFullRecord.Attach(acceptCcsandAlertFragment2TemplateTransformer);
        validateFullRecord.Attach(recordFragment);
        verifyFragmentInRecord.Attach(recordFragment);
        verifyFragmentInRecord.Attach(deserializeHandshakeRecord);
        verifyFragmentInRecord.Attach(errorHandlerChess);
        verifyFragmentInRecord.Attach(deserializeAlertRecord);
        verifyFragmentInRecord.Attach(acceptCcsandAlertFragment2TemplateTransformer);
        // Back edge: change-cipher-spec output is deserialized again as records.
        acceptCcsandAlertFragment2TemplateTransformer.Attach(deserializeRecord);
        errorHandlerChess.Attach(createAppDataChannelMessage);
        recordFragment.Attach(moveBytes);
        // Handshake messages go both to fragment handling and, through the downgrade and
        // certificate stages, to the state transition.
        deserializeHandshakeRecord.Attach(handshakeFragment);
        deserializeHandshakeRecord.Attach(downgradeNode);
        downgradeNode.Attach(processHandshake);
        handshakeFragment.Attach(noOperationMoveBytes);
        processHandshake.Attach(validateData);
        validateData.Attach(sendHandshakeRecord);
        // Handshake transitions reach channel events only after passing errorHandlerHandshake.
        errorHandlerHandshake.Attach(serializeHandshakeMessageToChannelMessage);
        sendHandshakeRecord.Attach(errorHandlerHandshake);
        sendHandshakeRecord.Attach(receiveController);
        deserializeAlertRecord.Attach(errorHandlerAlert);
        errorHandlerAlert.Attach(createAlertMessage);
        // Handshake, application-data, alert and send-count messages all end in the channel's
        // event stage.
        serializeHandshakeMessageToChannelMessage.Attach(channel.Events);
        createAppDataChannelMessage.Attach(channel.Events);
        createAlertMessage.Attach(channel.Events);
        prepareRecordFromTlsData.Attach(sendBytes);
        errorSource.Attach(createDataChannelSendNMessage);
        createDataChannelSendNMessage.Attach(channel.Events);

        // The data-flow channel serves as both halves of the duplex channel, with the handshake
        // controller as its third argument.
        DuplexChannel returnValue =
            new DuplexChannel(channel, channel, receiveController);
        // Started only after every stage is attached and allNodesTask is set.
        channel.Start();
        return returnValue;
    }

    /// <summary>
    /// Disposes first and only then marks the instance closed; on the shared Instance this blocks
    /// every later CreateTlsChannel call.
    /// </summary>
    public async Task FlushAsync()
    {
        await DisposeCoreAsync().ConfigureAwait(false);
        isCalledClose = true;
    }

    /// <summary>
    /// Disposes the session table shared by all channels created through this instance.
    /// </summary>
    protected virtual Task DisposeCoreAsync()
    {
        m_handshakeConnectionStateFactory.Dispose();
        return TaskUtilities.CompletedTask;
    }

    protected void ThrowIfDisposed()
    {
        if (isCalledClose)
        {
            {
                TlsThrowHelper.ThrowDisposed(GetType());
            }
        }
    }

    /// <summary>
    /// Curried: given a handler, returns an error callback that casts the error to a
    /// state-transition result and executes it; an exception from Execute is logged at Verbose
    /// level and replaced by a completed task.
    /// </summary>
    private static Func<IRequestHandler<Tls13Result<StateTransition>>, Func<Tls13Error, ISessionContext, Task>>
        ErrorFlowCreator(ILogSink log)
    {
        return
            target =>
                (error, context) => AsyncHelper.TryCatchAsync(
                    () => target.Execute((Tls13Result<StateTransition>)error, context),
                    exception =>
                    {
                        LogHelper.Write(log, LogLevel.Verbose, "TLS",
                            "HandshakeController - Exception while handling error: {0}", new object[] { exception });
                        return TaskUtilities.CompletedTask;
                    });
    }

    private static Func<IRequestHandler<Tls13Result<StateTransition>>, Func<Tls13Error, ISessionContext, Task>>
        CreateErrorHandlerFactory(ILogSink log)
    {
        return ErrorFlowCreator(log);
    }

    /// <summary>
    /// All deserializers share one ExtensionRules object; the map is copied into a
    /// ConcurrentDictionary and dispatched by content type.
    /// </summary>
    private static ContentTypeHandler CreateMessageDeserializer()
    {
        ExtensionRules rules = new ExtensionRules();
        Dictionary<ContentType, ContentTypeHandler> registrations = new Dictionary<ContentType, ContentTypeHandler>()
        {
            {ContentType.Certificate, new CertificateDeserializer(rules)},
            {ContentType.CertificateRequest, new CertificateRequestDeserializer(rules)},
            {ContentType.CertificateVerify, new KeyShareDeserializer(rules)},
            {ContentType.ClientHello, new ClientHelloDeserializer(rules)},
            {ContentType.ServerHello, new ServerHelloReader(rules)},
            {ContentType.EncryptedExtensions, new EncryptedExtensionsDeserializer(rules)},
            {ContentType.EndOfEarlyData, new EmptyMessageDeserializer(rules)},
            {ContentType.Finished, new FinishedDeserializer(rules)},
            {ContentType.KeyUpdate, new KeyShareReader(rules)},
            {ContentType.NewSessionTicket, new PskIdentityReader(rules)}
        };

        var serialRegistry = new ConcurrentDictionary<ContentType, ContentTypeHandler>(registrations);
        return new DispatchingDeserializer(serialRegistry, rules);
    }

    /// <summary>
    /// Short-circuits on HasError, so Value is read only for results without an error; otherwise
    /// requires ApplicationData2 content with RecordType Success.
    /// </summary>
    private static bool IsErrorOrApplicationData(Tls13Result<DeserializeRecordResult> record, ISessionContext context)
    {
        return record.HasError
            || (record.Value.ContentType == ContentType2.ApplicationData2
                && record.Value.RecordType == EndpointRole.Success);
    }
}
