/*
 * Channel message that reports how many bytes were sent for an InboundMessage request. Accept
 * hands it to the socket's ProcessSentMessageAsync.
 */
using System.Threading.Tasks;
internal class DataSentMessage : ChannelMessage {
    InboundMessage request;
    int bytesSent;
    public InboundMessage Request {
        get { return this.request; }
        set { this.request = value; }
    }
    public int BytesSent {
        get { return this.bytesSent; }
        private set { this.bytesSent = value; }
    }
    public DataSentMessage(InboundMessage request, int bytesSent) {
        this.Request = request;
        this.BytesSent = bytesSent;
    }
    /// <summary>
    /// Each message subclass calls its own socket method, so the socket needs no type test to
    /// handle it.
    /// </summary>
    public override Task Accept(ITlsSocket socket) {
        return socket.ProcessSentMessageAsync(this);
    }
    public override string ToString() {
        return string.Format("ChannelDataSendMessage - BytesSent: {0}, Request: {1}", BytesSent, Request);
    }
}
