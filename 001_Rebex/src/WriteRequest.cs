/*
 * Bundles the arguments for one write: the data buffer, a Counted<int> count, a cancellation
 * token, and a timeout. The setters are private and only the constructor assigns them. None of the
 * arguments is validated, so null or default values are stored as given.
 */
using System;
using System.Threading;
internal class WriteRequest {
    ByteSegment<byte> buffer;
    Counted<int> count;
    CancellationToken cancelToken;
    TimeSpan timeout;
    public ByteSegment<byte> Buffer {
        get { return this.buffer; }
        private set { this.buffer = value; }
    }
    public Counted<int> Count {
        get { return this.count; }
        private set { this.count = value; }
    }
    public CancellationToken CancelToken {
        get { return this.cancelToken; }
        private set { this.cancelToken = value; }
    }
    public TimeSpan Timeout {
        get { return this.timeout; }
        private set { this.timeout = value; }
    }
    public WriteRequest(ByteSegment<byte> buffer, Counted<int> count, CancellationToken cancelToken, TimeSpan timeout) {
        this.Buffer = buffer;
        this.Count = count;
        this.CancelToken = cancelToken;
        this.Timeout = timeout;
    }
}
