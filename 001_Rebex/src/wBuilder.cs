/*
 * Holds helpers for reading and sending records. SegmentBuffer gathers deserialized records for
 * one request and returns their byte buffers when flushed. AsyncActionWrapper wraps an
 * asynchronous action whose outcome is reported through a Counted<int>. PayloadEnvelope carries a
 * payload with its content type, optional state and a final flag. SegmentBuffer is filled through
 * AddSegment, inspected through SegmentCount, AllFinal and HasPayload, and emptied by ResetState.
 * FlushSegments picks which chunks to release from the segment count and from whether the segments
 * are fragmented handshake records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

internal class SegmentBuffer : Cancellation
{
    /// <summary>
    /// Records are kept in arrival order, which FlushSegments relies on when it looks at the first
    /// and last segment.
    /// </summary>
    private readonly List<DeserializeRecordResult> segments;
    private Maybe<IHandshakeStream> pendingResult;
    private IReadRecordCounter replyTarget;
    /// <summary>
    /// Null or a non-positive value means no explicit limit; see ResolveLimit.
    /// </summary>
    private int? limit;

    /// <summary>
    /// timeout is in milliseconds and reaches the base as a TimeSpan, together with
    /// RetryMode.Linear.
    /// </summary>
    public SegmentBuffer(ByteSegment<byte> buffer, int connectionId, int requestId, Maybe<CipherSuiteDescriptor> keySchedule, Counted<int> completion, System.Threading.CancellationToken cancellationToken, System.Threading.CancellationTokenSource cancellationSource, int timeout)
        : base(RetryMode.Linear, buffer, completion, connectionId, requestId, cancellationToken, cancellationSource, TimeSpan.FromMilliseconds(timeout))
    {
        segments = new List<DeserializeRecordResult>();
        // PendingResult is the descriptor's Outputs when a key schedule is present, and None
        // otherwise.
        PendingResult = MaybeExtensions.SelectMany(keySchedule, descriptor => descriptor.Outputs);
        // Without a key schedule, ReplyTarget starts as a fresh RecordCounters.
        ReplyTarget = keySchedule.Match<IReadRecordCounter>(descriptor => descriptor.Parameters, () => new RecordCounters());
    }

    public Maybe<IHandshakeStream> PendingResult
    {
        get
        {
            return pendingResult;
        }
        private set
        {
            pendingResult = value;
        }
    }
    public IReadRecordCounter ReplyTarget
    {
        get
        {
            return replyTarget;
        }
        private set
        {
            replyTarget = value;
        }
    }
    public int? Limit
    {
        get
        {
            return limit;
        }
        set
        {
            limit = value;
        }
    }

    public IEnumerable<DeserializeRecordResult> Segments
    {
        get
        {
            return segments;
        }
    }

    public int SegmentCount
    {
        get
        {
            return segments.Count;
        }
    }

    public bool AllFinal
    {
        get
        {
            bool a;
            // An empty buffer reports false; otherwise the result is true only when every
            // segment's RecordType is EndpointRole.Success.
            if (segments.Count != 0)
            {
                a = false;
            }
            else
            {
                a = true;
            }
            if (!a)
            {
                return segments.All((DeserializeRecordResult s) => s.RecordType == EndpointRole.Success);
            }
            return false;
        }
    }
    public bool HasPayload
    {
        get
        {
            // False when there are no segments; a segment counts if either its FragmentStart or
            // its ContentBytes is non-empty.
            return segments.Any((DeserializeRecordResult s) => s.FragmentStart.Count > 0 || s.ContentBytes.Count > 0);
        }
    }

    public void AddSegment(DeserializeRecordResult target)
    {
        segments.Add(target);
    }
    public int ResolveLimit(int typicalSize)
    {
        int? count = Limit;
        // Example: with Limit null, 0 or -5 and typicalSize 16384 the result is 16384; with Limit
        // 512 it is 512.
        if (count == null || count.GetValueOrDefault() <= 0)
        {
            return typicalSize;
        }
        return Limit.Value;
    }

    protected override void ResetState()
    {
        // Only forgets the segments; the buffers they reference are not released here.
        segments.Clear();
    }

    protected override void FlushSegments()
    {
        // When the flag is off, the method returns before the try, so no buffers are released and
        // MarkFlushed is not called.
        if (!FeatureFlags.IsEnabledByDefault)
        {
            return;
        }
        try
        {
            int num = SegmentCount;

            // AllFinal is false for an empty list, so the count check is what stops release when
            // there are no segments; all-Success segments are also left alone.
            if (!AllFinal && num != 0)
            {
                DeserializeRecordResult first = this.Segments.First<DeserializeRecordResult>();
                if (num == 1)
                {
                    // A lone segment's chunk is released unless it is a fragmented handshake
                    // record.
                    if (!first.IsKnownFragmentedHandshakeRecord)
                    {
                        ByteBufferExtensions.ReleaseChunk(first.ContentBytes);
                    }
                }
                else
                {
                    DeserializeRecordResult last = this.Segments.Last<DeserializeRecordResult>();
                    // Leaf buffers from every segment are returned to the shared pool, except
                    // leaves also used by a fragmented handshake segment; Except also drops
                    // duplicates, so a leaf shared by two segments is returned once.
                    if (last.IsKnownFragmentedHandshakeRecord)
                    {
                        ArrayUtils.ForEach<byte[]>(this.Segments.SelectMany((DeserializeRecordResult s) => ByteBufferExtensions.GetLeafBuffers(s.ContentBytes)).Except(from s in this.Segments
                                                                                                                                                          where s.IsKnownFragmentedHandshakeRecord
                                                                                                                                                          from b in ByteBufferExtensions.GetLeafBuffers(s.ContentBytes)
                                                                                                                                                          select b), new Action<byte[]>(BufferPool<byte>.Shared.Return));
                    }
                    else
                    {
                        // Otherwise the chunks of all segments are released together.
                        ByteBufferExtensions.ReleaseChunks(this.Segments.Select((DeserializeRecordResult s) => s.ContentBytes));
                    }
                }
            }
        }
        finally
        {
            // Runs even if releasing throws, so once the try is entered the flush is always marked
            // done.
            MarkFlushed();
        }
    }
}
internal class AsyncActionWrapper : ChannelMessage
{
    /// <summary>
    /// Value placed in Throttle when the operation succeeds; StartAsync uses the matching literal
    /// -1.
    /// </summary>
    public const int CompletedValue = -1;
    private Func<Task> operation;
    private Counted<int> throttle;

    public AsyncActionWrapper(Func<Task> func, Counted<int> counter)
    {
        // Null is rejected both here and in the implicit conversion.
        if (func == null)
        {
            throw new ArgumentNullException("func");
        }
        Operation = func;
        Throttle = counter;
    }

    /// <summary>
    /// Without a counter, a new Counted&lt;int&gt; is created and exposed through Throttle.
    /// </summary>
    public AsyncActionWrapper(Func<Task> func) : this(func, new Counted<int>())
    {
    }

    private Func<Task> Operation
    {
        get
        {
            return operation;
        }
        set
        {
            operation = value;
        }
    }

    public Counted<int> Throttle
    {
        get
        {
            return throttle;
        }
        private set
        {
            throttle = value;
        }
    }

    /// <summary>
    /// Failures are passed to Throttle and not rethrown, so the task from StartAsync completes
    /// normally and callers learn the outcome from Throttle.
    /// </summary>
    public async Task StartAsync()
    {
        try
        {
            await Operation().ConfigureAwait(false);
            Throttle.TrySetResult(-1);
        }
        catch (Exception ex)
        {
            Throttle.TrySetException(ex);
        }
    }

    public override Task Accept(ITlsSocket socket)
    {
        // Double dispatch: the socket picks how to send this message type.
        return socket.ProcessSendOperationAsync(this);
    }

    /// <summary>
    /// Lets a Func&lt;Task&gt; be used wherever an AsyncActionWrapper is expected, with a fresh
    /// counter.
    /// </summary>
    public static implicit operator AsyncActionWrapper(Func<Task> func)
    {
        if (func == null)
        {
            throw new ArgumentNullException("func");
        }
        return new AsyncActionWrapper(func);
    }
}
internal class PayloadEnvelope
{
    private bool isFinal;
    private ByteSegment<byte> payload;
    private ContentType2 source;
    private Maybe<object> state;

    /// <summary>
    /// The ArraySegment is converted to ByteSegment; state is None and isFinal is false.
    /// </summary>
    public PayloadEnvelope(ArraySegment<byte> payload, ContentType2 source) : this((ByteSegment<byte>)payload, source, Maybe<object>.None, false)
    {
    }

    public PayloadEnvelope(ByteSegment<byte> payload, ContentType2 source, Maybe<object> state) : this(payload, source, state, false)
    {
    }

    public PayloadEnvelope(ByteSegment<byte> payload, ContentType2 source, Maybe<object> state, bool isFinal)
    {
        Payload = payload;
        Source = source;
        // A null Maybe is replaced with None, so State is never null.
        State = ((state == null) ? MaybeFactory.None<object>() : state);
        IsFinal = isFinal;
    }

    public bool IsFinal
    {
        get
        {
            return isFinal;
        }
        private set
        {
            isFinal = value;
        }
    }

    public ByteSegment<byte> Payload
    {
        get
        {
            return payload;
        }
        private set
        {
            payload = value;
        }
    }

    public ContentType2 Source
    {
        get
        {
            return source;
        }
        private set
        {
            source = value;
        }
    }

    public Maybe<object> State
    {
        get
        {
            return state;
        }
        private set
        {
            state = value;
        }
    }
}
