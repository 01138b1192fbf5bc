/*
 * Carries data received on the channel, its content type, and the Cancellation request it answers.
 * When that request is also a SegmentBuffer, it is kept as the Response. HasRecord is true only
 * when such a response exists and its AllFinal flag is set. Accept routes the message to the
 * socket's ProcessReceivedMessageAsync.
 */
using System;
using System.Threading.Tasks;
internal class ReceivedDataMessage : ChannelMessage {
    Cancellation request;
    ByteSegment<byte> data;
    ContentType2 contentType;
    Maybe<SegmentBuffer> response;
    /// <summary>
    /// Delegates used by HasRecord, created the first time it is read and then reused.
    /// </summary>
    static Func<SegmentBuffer, bool> allFinalSelector;
    static Func<bool> noResponseSelector;
    public Cancellation Request {
        get { return this.request; }
        private set { this.request = value; }
    }
    public ByteSegment<byte> Data {
        get { return this.data; }
        private set { this.data = value; }
    }
    public ContentType2 ContentType {
        get { return this.contentType; }
        private set { this.contentType = value; }
    }
    public Maybe<SegmentBuffer> Response {
        get { return this.response; }
        private set { this.response = value; }
    }
    public bool HasRecord {
        get {
            return
                this.Response.Match<bool>(
                    (allFinalSelector ?? (allFinalSelector = new Func<SegmentBuffer, bool>(ReceivedDataMessage.IsAllFinal))),
                    (noResponseSelector ?? (noResponseSelector = new Func<bool>(ReceivedDataMessage.NoResponse))));
        }
    }
    public ReceivedDataMessage(ByteSegment<byte> data, ContentType2 contentType, Cancellation request) {
        // A request is required. ChannelHandlers passes a policy cast with as, so a null here
        // shows up as this exception.
        if (request == null) { throw new ArgumentNullException("request"); }
        // The default content type value is treated as unset and rejected.
        if (contentType == default(ContentType2)) { throw new ArgumentException("contentType"); }
        this.Data = data;
        this.ContentType = contentType;
        this.Request = request;
        // The same object is stored twice: as Request, and also as Response when it is a
        // SegmentBuffer.
        this.Response = (request is SegmentBuffer) ? ((Maybe<SegmentBuffer>)(((SegmentBuffer)(request)))) : MaybeFactory.None<SegmentBuffer>();
    }
    public override Task Accept(ITlsSocket socket) {
        return socket.ProcessReceivedMessageAsync(this);
    }
    public override string ToString() {
        return string.Format("ChannelDataReceivedMessage - ContentType: {0}, Request: {1}", ContentType, Request);
    }
    static bool IsAllFinal(SegmentBuffer buffer) {
        return buffer.AllFinal;
    }
    static bool NoResponse() {
        // Without a SegmentBuffer response, HasRecord is always false.
        return false;
    }
}
