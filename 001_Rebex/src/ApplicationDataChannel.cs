/*
 * Thin subclass of Cancellation that always passes RetryMode.Custom to the base constructors and
 * forwards the buffer, offset, count and cancellation arguments unchanged.
 */
using System.Threading;
internal class ApplicationDataChannel : Cancellation {
    public ApplicationDataChannel(ByteSegment<byte> buffer, int offset, int count, CancellationTokenSource cancellationSource) : base(RetryMode.Custom, buffer, offset, count, cancellationSource) { }
    /// <summary>
    /// This form also passes a Counted&lt;int&gt; and a separate CancellationToken along with the
    /// source.
    /// </summary>
    public ApplicationDataChannel(ByteSegment<byte> buffer, Counted<int> counted, int offset, int count, CancellationToken cancellationToken, CancellationTokenSource cancellationSource) : base(RetryMode.Custom, buffer, counted, offset, count, cancellationToken, cancellationSource) { }
}
