/// <summary>
/// Wraps a payload envelope as a cancellable, exponentially retried operation that may carry a
/// cipher-suite descriptor. The constructor takes the envelope's payload and derives the pending
/// MAC streams and the active context from the descriptor, falling back to new RecordCounters
/// without one. Subscribe disposes that descriptor, WithBuffer swaps the payload in place, and
/// Flush releases the payload chunk only when the feature flag is enabled.
/// </summary>
internal class InboundMessage : Cancellation
{
    private readonly Maybe<CipherSuiteDescriptor> cipherSuite;
    private Maybe<IMacStream> pendingItems;
    private Context activeContext;
    private ByteSegment<byte> payload;
    private PayloadEnvelope hostBinding;

    public InboundMessage(PayloadEnvelope sendDataInfo, int connectionId, int requestId, Maybe<CipherSuiteDescriptor> keySchedule, Counted<int> completion, System.Threading.CancellationToken cancellationToken, System.Threading.CancellationTokenSource cancellationSource, System.TimeSpan timeout)
        : base(RetryMode.Exponential, sendDataInfo.Payload, completion, connectionId, requestId, cancellationToken, cancellationSource, timeout)
    {
        cipherSuite = keySchedule;
        HostBinding = sendDataInfo;
        Payload = sendDataInfo.Payload;
        // Empty when no descriptor is given.
        PendingItems = MaybeExtensions.SelectMany(keySchedule, descriptor => descriptor.Inputs);
        ActiveContext = keySchedule.Match<Context>(descriptor => descriptor.Parameters, () => new RecordCounters());
    }

    public ContentType2 Settings => HostBinding.Source;


    public Maybe<object> Values => HostBinding.State;

    public Maybe<IMacStream> PendingItems
    {
        get => pendingItems;
        private set => pendingItems = value;
    }

    public Context ActiveContext
    {
        get => activeContext;
        private set => activeContext = value;
    }

    public ByteSegment<byte> Payload
    {
        get => payload;
        private set => payload = value;
    }

    public PayloadEnvelope HostBinding
    {
        get => hostBinding;
        private set => hostBinding = value;
    }

    public virtual void Subscribe()
    {
        Maybe<CipherSuiteDescriptor> suite = cipherSuite;
        suite.Switch(descriptor => descriptor.Dispose(), () => { });
    }

    public virtual InboundMessage WithBuffer(ByteSegment<byte> fre)
    {
        // Mutates this instance and returns it, so every holder sees the new buffer; the previous
        // payload is not released here.
        Payload = fre;
        return this;
    }

    protected override void Flush()
    {
        // When disabled, the payload stays held and the message is not marked flushed.
        if (!FeatureFlags.IsEnabledByDefault)
        {
            return;
        }
        ByteBufferExtensions.ReleaseChunk(Payload);
        MarkFlushed();
    }

    protected override void ResetBuffer()
    {
        // Drops the reference without releasing the chunk.
        Payload = ByteSegment<byte>.Empty;
    }
}
