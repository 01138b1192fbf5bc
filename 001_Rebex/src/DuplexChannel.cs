/*
 * Holds a sender pipe, a receiver and a handshake connection, and exposes each through a getter
 * that throws once the channel has been flushed. Flushing through either FlushAsync or the
 * blocking Dispose flushes the three in turn and then marks the object disposed, so any property
 * read after that fails.
 */
using System;
using System.Threading.Tasks;

internal class DuplexChannel : IFlushable, IDisposable
{
    private bool disposed;
    private readonly IAsyncStreamPipe sender;
    private readonly IStreamSender receiver;
    private readonly ITlsConnection handshakeController;

    public DuplexChannel(IAsyncStreamPipe sender, IStreamSender receiver, ITlsConnection handshakeController)
    {
        // Argument validation
        if (sender == null) throw new ArgumentNullException(nameof(sender));
        if (receiver == null) throw new ArgumentNullException(nameof(receiver));
        if (handshakeController == null) throw new ArgumentNullException(nameof(handshakeController));

        // State setup
        this.sender = sender;
        this.receiver = receiver;
        this.handshakeController = handshakeController;

        disposed = false;
    }

    public IAsyncStreamPipe Sender
    {
        get
        {
            ThrowIfOpened();
            return sender;
        }
    }

    public IStreamSender Receiver
    {
        get
        {
            ThrowIfOpened();
            return receiver;
        }
    }

    public ITlsConnection HandshakeController
    {
        get
        {
            ThrowIfOpened();
            return handshakeController;
        }
    }

    public async Task FlushAsync()
    {
        await InitializeCoreAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Blocks the calling thread until the asynchronous flush finishes, and an exception from any
    /// of the flushes surfaces from Wait wrapped in an AggregateException.
    /// </summary>
    public void Dispose()
    {
        // Don't return before all disposable objects had a chance to be disposed.
        FlushAsync().Wait();
    }

    protected virtual async Task InitializeCoreAsync()
    {
        await sender.FlushAsync().ConfigureAwait(false);
        await receiver.FlushAsync().ConfigureAwait(false);
        await handshakeController.FlushAsync().ConfigureAwait(false);

        // This is set only after all three flushes complete, so if one throws, the later ones are
        // skipped and the getters keep working.
        disposed = true;
    }
    
    protected virtual void ThrowIfOpened()
    {
        if (disposed) TlsThrowHelper.ThrowDisposed(GetType());
    }
}
