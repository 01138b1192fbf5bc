/// <summary>
/// Runs a named background thread that keeps polling a provider's socket for readability. The
/// thread ends when the provider is closed or collected, or when the watcher is disposed or
/// finalized. It holds the socket strongly but the provider only through a weak reference, so the
/// watcher never keeps the provider alive. Dispose and the finalizer only raise a volatile stop
/// flag and do not wait, so the thread exits at its next loop check, after the current Poll
/// returns.
/// </summary>
internal class SocketWatcher : System.IDisposable
{
    private readonly int threadId;
    private readonly SocketWatcher.PollWorker worker;

    public SocketWatcher(ISocketProvider provider, string threadName)
    {
        this.worker = new SocketWatcher.PollWorker(provider, threadName);
        // Captured once here, so ThreadId stays valid after the thread has ended.
        this.threadId = this.worker.thread.ManagedThreadId;
    }

    ~SocketWatcher()
    {
        this.Dispose(false);
    }

    public void Dispose()
    {
        this.Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        SocketWatcher.PollWorker worker = this.worker;
        if (worker == null)
            return;
        worker.stopRequested = true;
    }

    public int ThreadId { get { return this.threadId; } }

    private class PollWorker
    {
        internal readonly Rebex.Net.ISocket socket;
        internal readonly System.WeakReference ownerRef;
        internal readonly System.Threading.Thread thread;
        internal volatile bool stopRequested;
        public PollWorker(ISocketProvider provider, string threadName)
        {
            this.socket = provider.Socket;
            this.ownerRef = new System.WeakReference(provider, false);
            this.thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.Run));
            this.thread.Name = threadName;
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        /// <summary>
        /// Kept out of line so the strong provider reference taken from the weak one lives only for
        /// this call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsOwnerOpen()
        {
            ISocketProvider provider = this.ownerRef.Target as ISocketProvider;
            return provider != null && provider.IsOpen();
        }

        private void Run()
        {
            while (!this.stopRequested)
            {
                bool readable;
                try
                {
                    readable = this.socket.Poll(5000000, Rebex.Net.SocketSelectMode.SelectRead);
                }
                catch
                {
                    // A failing Poll is treated as readable so the owner is checked once more, and
                    // the raised flag ends the loop after this pass either way.
                    readable = true;
                    this.stopRequested = true;
                }
                // A readable socket with its owner still open keeps the loop going; a quiet socket
                // ends it only once the owner has been collected.
                if (readable)
                {
                    if (!this.IsOwnerOpen())
                        return;
                }
                else if (!this.ownerRef.IsAlive)
                {
                    return;
                }
            }
        }
    }
}
