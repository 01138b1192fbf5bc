/*
 * Provides async coordination primitives. AsyncLock hands out IDisposable releasers over a
 * one-slot AsyncSemaphore. The semaphore keeps a free-slot count and a FIFO list of waiters, and
 * Release passes a slot directly to the oldest waiter instead of raising the count.
 * ErrorPropagation is a two-state flag changed only by compare-and-swap. SerialTaskRunner queues
 * jobs by swapping its tail task, so each job starts only after the previous one has finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

internal class AsyncLock {
    private readonly AsyncSemaphore semaphore;
    private readonly Task<IDisposable> cachedReleaser;
    public const string AsyncWaitFailedMessage = "Async wait failed.";
    public const int SemaphoreCount = 1;

    /// <summary>
    /// A count and maximum of 1 give one holder at a time. When the slot is taken at once, the same
    /// cached releaser task is handed out again, so no new releaser is allocated.
    /// </summary>
    public AsyncLock() {
        this.semaphore = new AsyncSemaphore(1, 1);
        this.cachedReleaser = TaskUtilities.FromResult<IDisposable>(new Releaser(this.semaphore, true));
    }

    /// <summary>
    /// Each returned releaser must be disposed exactly once. For example, a free lock has count 1,
    /// WaitAsync lowers it to 0, and disposing returns it to 1. A second Dispose finds count equal
    /// to max and throws SemaphoreFullException.
    /// </summary>
    public Task<IDisposable> LockAsync(CancellationToken cancellationToken) {
        Task primaryTask = this.semaphore.WaitAsync(cancellationToken);
        ThrowIfWaitFailed(primaryTask);
        // A pending wait gets a new releaser, created by CreateReleaser once the wait completes.
        // That continuation rethrows as AsyncWaitException if the wait was cancelled or failed.
        if (!primaryTask.IsCompleted) {
            return TaskExtensions2.ContinueWithResult<IDisposable>(primaryTask, this.CreateReleaser);
        }
        return this.cachedReleaser;
    }

    public Task<IDisposable> LockAsync() {
        return this.LockAsync(CancellationToken.None);
    }

    private static void ThrowIfWaitFailed(Task waitTask) {
        if (waitTask.IsCanceled || waitTask.IsFaulted) {
            // For a cancelled task, Exception is null, so the inner exception is null.
            throw new AsyncWaitException("Async wait failed.", waitTask.Exception);
        }
    }

    private IDisposable CreateReleaser(Task waitTask) {
        ThrowIfWaitFailed(waitTask);
        return new Releaser(this.semaphore, false);
    }

    private class Releaser : IDisposable {
        private readonly bool cached;
        private readonly AsyncSemaphore semaphore;

        public Releaser(AsyncSemaphore asyncSemaphore, bool cached) {
            if (asyncSemaphore == null) {
                throw new ArgumentNullException("asyncSemaphore");
            }
            this.semaphore = asyncSemaphore;
            this.cached = cached;
        }

        public void Dispose() {
            this.semaphore.Release();
        }
    }
}

internal sealed class AsyncSemaphore : IDisposable {
    /// <summary>
    /// The waiters list is also the lock object for every change to the count and the queue. Index
    /// 0 is the oldest waiter.
    /// </summary>
    private readonly List<Counted<object>> waiters;
    private bool disposed;
    private readonly int maxCount;
    private int currentCount;

    /// <summary>
    /// Allowed ranges are maxCount of at least 1 and initialCount from 0 through maxCount.
    /// </summary>
    public AsyncSemaphore(int initialCount, int maxCount) {
        if (maxCount <= 0) {
            throw new ArgumentOutOfRangeException("maxCount");
        }
        if ((initialCount > maxCount) || (initialCount < 0)) {
            throw new ArgumentOutOfRangeException("initialCount");
        }
        this.currentCount = initialCount;
        this.maxCount = maxCount;
        this.waiters = new List<Counted<object>>();
        this.disposed = false;
    }

    public int CurrentCount {
        get {
            this.ThrowIfDisposed();
            return this.currentCount;
        }
    }

    public int MaximumCount {
        get {
            this.ThrowIfDisposed();
            return this.maxCount;
        }
    }

    public int WaitingCount {
        get {
            this.ThrowIfDisposed();
            lock (this.waiters) {
                return this.waiters.Count;
            }
        }
    }

    /// <summary>
    /// Every pending waiter is removed in arrival order and icnm is called on it. After that,
    /// members that check disposal throw ObjectDisposedException.
    /// </summary>
    public void Dispose() {
        if (!this.disposed) {
            lock (this.waiters) {
                while (this.waiters.Count > 0) {
                    Counted<object> item = this.waiters[0];
                    this.waiters.RemoveAt(0);
                    item.TrySetCanceled();
                }
            }
            this.disposed = true;
        }
    }

    public Task WaitAsync() {
        return this.WaitAsync(CancellationToken.None);
    }

    public Task WaitAsync(CancellationToken cancellationToken) {
        Task task;
        this.ThrowIfDisposed();
        // An already-cancelled token throws before the count is touched.
        cancellationToken.ThrowIfCancellationRequested();
        lock (this.waiters) {
            if (this.currentCount > 0) {
                this.currentCount--;
                task = TaskUtilities.CompletedTask;
            }
            else {
                Counted<object> waiter = new Counted<object>();
                this.waiters.Add(waiter);
                // On cancellation the waiter leaves the queue, so Release cannot hand it the slot.
                // The finally block calls icnm even if removal throws.
                CancellationTokenRegistration registration = cancellationToken.Register(() => {
                    try {
                        lock (this.waiters) {
                            this.waiters.Remove(waiter);
                        }
                    }
                    finally {
                        waiter.TrySetCanceled();
                    }
                });
                Task<object> waiterTask = waiter.Task;
                // However the waiter task ends, its token registration is released.
                TaskExtensions2.ContinueWithAction(waiterTask, (completed) => registration.Dispose());
                task = waiterTask;
            }
        }
        return task;
    }

    public void Release() {
        this.ThrowIfDisposed();
        lock (this.waiters) {
            // At full count nothing is outstanding, so an extra Release is an error.
            if (this.currentCount == this.maxCount) {
                throw new SemaphoreFullException();
            }
            // The count rises only when nobody waits. Otherwise the slot goes straight to the
            // oldest waiter via icnj(null). For example, with max 1, count 0 and two waiters, two
            // Releases wake both waiters in order while the count stays 0. A third Release makes
            // it 1, and a fourth throws.
            if (this.waiters.Count <= 0) {
                this.currentCount++;
            }
            else {
                Counted<object> item = this.waiters[0];
                this.waiters.RemoveAt(0);
                item.TrySetResult(null);
            }
        }
    }

    public override string ToString() {
        this.ThrowIfDisposed();
        return string.Format("CurrentCount: {0}, MaximumCount: {1}, WaitingCount: {2}", this.CurrentCount, this.MaximumCount, this.WaitingCount);
    }

    private void ThrowIfDisposed() {
        if (this.disposed) {
            throw new ObjectDisposedException("AsyncSemaphore");
        }
    }
}

internal class AsyncWaitException : Exception {
    public AsyncWaitException() {
    }

    public AsyncWaitException(string message) : base(message) {
    }

    public AsyncWaitException(string message, Exception innerException) : base(message, innerException) {
    }

    protected AsyncWaitException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
}

internal sealed class ErrorPropagation {
    private int state;
    private const int NotSetState = 0;
    private const int SetState = 1;
    private const int ReadComparand = -1;

    public ErrorPropagation() {
        this.state = 0;
    }

    /// <summary>
    /// Neither stored state is ever -1, so this CompareExchange never writes and only gives an
    /// atomic read of state.
    /// </summary>
    public bool IsSet =>
        (Interlocked.CompareExchange(ref this.state, -1, -1) == 1);

    public bool IsNotSet =>
        !IsSet;

    /// <summary>
    /// Returns true only for the caller that moves the state from 0 to 1. Calls on an already set
    /// flag return false.
    /// </summary>
    public bool TrySet() {
        return (Interlocked.CompareExchange(ref this.state, 1, 0) == 0);
    }

    public bool TryReset()  {
        // Returns true only for the caller that moves the state from 1 to 0.
        return (Interlocked.CompareExchange(ref this.state, 0, 1) == 1);
    }
}

internal class SerialTaskRunner : IDisposable {
    /// <summary>
    /// lastTask is the tail of the queue: the task the next job must wait for.
    /// </summary>
    private Task lastTask = TaskUtilities.CompletedTask;
    private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

    private async Task<TaskCompletionSource<object>> FetchTurn() {
        this.cancellation.Token.ThrowIfCancellationRequested();
        TaskCompletionSource<object> completionSource = new TaskCompletionSource<object>();
        // Swapping in its own task atomically gives each caller a distinct predecessor, even under
        // concurrent calls.
        Task previousTask = Interlocked.Exchange<Task>(ref this.lastTask, completionSource.Task);
        try {
            // A failure or cancellation of the previous job is swallowed, so one bad job does not
            // block the jobs after it.
            await previousTask.ConfigureAwait(false);
        }
        catch {
        }
        // After Dispose, a job whose turn arrives cancels its own source and throws
        // OperationCanceledException. Its successor then swallows that cancellation and stops the
        // same way, so the whole queue drains.
        this.ThrowIfCancelled(completionSource);
        return completionSource;
    }

    private void ThrowIfCancelled(TaskCompletionSource<object> completionSource) {
        if (this.cancellation.IsCancellationRequested) {
            completionSource.SetCanceled();
            this.cancellation.Token.ThrowIfCancellationRequested();
        }
    }

    public async Task RunSerially(Func<Task> action, Action<Task> continuation = null) {
        TaskCompletionSource<object> completionSource = await this.FetchTurn().ConfigureAwait(false);
        try {
            // The continuation runs only when the task succeeded, because the await above throws
            // otherwise. It still runs while this job holds the turn.
            Task task = action();
            await task.ConfigureAwait(false);
            if (continuation != null) {
                continuation(task);
            }
        }
        finally {
            // This runs even when the action or continuation throws, so the next queued job always
            // gets its turn.
            completionSource.SetResult(null);
        }
    }

    public async Task<T> RunSerially2<T>(Func<Task<T>> action, Action<Task<T>> continuation = null) {
        TaskCompletionSource<object> completionSource = await this.FetchTurn();
        try {
            Task<T> task = action();
            await task.ConfigureAwait(false);
            if (continuation != null) {
                continuation(task);
            }
            // After a successful await, Result returns the job's value without blocking.
            return task.Result;
        }
        finally {
            completionSource.SetResult(null);
        }
    }

    public void Dispose() {
        // Jobs already running keep going, while jobs still waiting throw when their turn comes.
        this.cancellation.Cancel();
    }
}
