/*
 * Helpers for blocking on, chaining, timing out and cancelling Task and Task<T> objects. The
 * blocking helpers wait, unwrap the AggregateException that the wait throws, and then demand the
 * RanToCompletion status. The chaining helpers validate their arguments and send continuations
 * through the private ContinueWithCore overloads on TaskScheduler.Default. The Select and
 * SelectMany methods let tasks be used in LINQ query syntax. Timeout and WithCancellation wrap a
 * task in a TaskCompletionSource, which the original task's continuation and a timer or a token
 * race to complete.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// <see cref="Task" /> extensions.
/// </summary>
internal static class TaskExtensions2
{
    /// <summary>
    /// This passes true in the slot that ConfigureAwait fills from continueOnCapturedContext, so a
    /// plain await uses the captured-context setting.
    /// </summary>
    public static TaskAwaiter GetAwaiter(this Task task) => new TaskAwaiter(task, true);

    public static ValueAwaiter<T> GetAwaiter2<T>(this Task<T> task) => new ValueAwaiter<T>(task, true);

    public static TaskAwaiter ConfigureAwait(this Task task, bool continueOnCapturedContext) => new TaskAwaiter(task, continueOnCapturedContext);

    public static ValueAwaiter<T> ConfigureAwait2<T>(this Task<T> task, bool continueOnCapturedContext) => new ValueAwaiter<T>(task, continueOnCapturedContext);

    /// <summary>
    /// Task.Result alone would wrap failures in an AggregateException. Result is read only after
    /// WaitAndRethrow's status check passes, so at that point it neither blocks nor throws.
    /// </summary>
    public static T GetResult<T>(this Task<T> task)
    {
        task.WaitAndRethrow();
        return task.Result;
    }

    /// <summary>
    /// Returns false, with result set to default, when the wait times out; a faulted or canceled
    /// task still throws through TryWait instead of returning false. millisecondsTimeout follows
    /// Task.Wait, where -1 waits indefinitely.
    /// </summary>
    public static bool TryGetResult<T>(this Task<T> task, int millisecondsTimeout, out T result)
    {
        var completed = task.TryWait(millisecondsTimeout);
        if (!completed)
        {
            result = default;
            return false;
        }

        result = task.Result;
        return true;
    }

    public static void WaitAndRethrow(this Task task)
    {
        try
        {
            task.Wait();
        }
        catch (AggregateException exception)
        {
            // Wait reports a fault or a cancellation as an AggregateException. The first inner
            // exception is handed on instead, and the aggregate itself is used when it has no
            // inner exception.
            ExceptionHelper.PreserveAndThrow(exception.InnerException ?? exception);
        }

        // Callers can rely on RanToCompletion once this returns; any other status ends in an
        // InvalidOperationException that names it.
        task.EnsureRanToCompletion();
    }

    public static bool TryWait(this Task task, int millisecondsTimeout)
    {
        try
        {
            // A false from Wait means the timeout elapsed while the task was still running; that
            // case returns without any status check.
            if (!task.Wait(millisecondsTimeout))
            {
                return false;
            }
        }
        catch (AggregateException exception)
        {
            ExceptionHelper.PreserveAndThrow(exception.InnerException ?? exception);
        }

        task.EnsureRanToCompletion();
        return true;
    }

    public static Task ContinueWithAction(this Task task, Action<Task> continuation)
    {
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        if (continuation == null)
        {
            throw new ArgumentNullException(nameof(continuation));
        }

        // ContinueWithCore sets no continuation options, so the continuation runs whatever the
        // antecedent's outcome was. The continuation must inspect the task it receives.
        return ContinueWithCore(task, continuation, CancellationToken.None, TaskContinuationOptions.None);
    }

    public static Task<TResult> ContinueWithResult<TResult>(this Task task, Func<Task, TResult> continuation)
    {
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        if (continuation == null)
        {
            throw new ArgumentNullException(nameof(continuation));
        }

        return ContinueWithCore(task, continuation, CancellationToken.None, TaskContinuationOptions.None);
    }

    public static Task<TResult> ContinueWithResult2<TSource, TResult>(this Task<TSource> task, Func<Task<TSource>, TResult> continuation)
    {
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        if (continuation == null)
        {
            throw new ArgumentNullException(nameof(continuation));
        }

        return ContinueWithCore(task, continuation, CancellationToken.None, TaskContinuationOptions.None);
    }

    public static Task<T> FromResult<T>(this T value)
    {
        return TaskUtilities.FromResult(value);
    }

    public static void WaitAndThrowFirst(this Task task)
    {
        try
        {
            task.Wait();
        }
        catch (AggregateException exception)
        {
            // Unlike WaitAndRethrow, this throws the first inner exception directly with a plain
            // throw, and no status check follows a normal return.
            throw exception.InnerExceptions.First();
        }
    }

    public static Task<TAnswer> Select<TModel, TAnswer>(
        this Task<TModel> sourceTask,
        Func<TModel, TAnswer> selectFunc)
    {
        if (sourceTask == null)
        {
            throw new ArgumentNullException(nameof(sourceTask));
        }

        if (selectFunc == null)
        {
            throw new ArgumentNullException(nameof(selectFunc));
        }

        // Validation happens here, outside the async method, so null arguments throw at the call
        // instead of being stored in the returned task.
        return SelectAsync(sourceTask, selectFunc);
    }

    public static async Task<TAnswer> SelectAsync<TModel, TAnswer>(
        this Task<TModel> sourceTask,
        Func<TModel, TAnswer> selectFunc)
    {
        // ConfigureAwait2(false) keeps the rest of this method off the captured context.
        var model = await sourceTask.ConfigureAwait2(false);
        return selectFunc(model);
    }

    public static Task<TAnswer> SelectMany<TModel, TAnswer>(
        this Task<TModel> sourceTask,
        Func<TModel, Task<TAnswer>> selectManyFunc)
    {
        if (sourceTask == null)
        {
            throw new ArgumentNullException(nameof(sourceTask));
        }

        if (selectManyFunc == null)
        {
            throw new ArgumentNullException(nameof(selectManyFunc));
        }

        return SelectManyAsync(sourceTask, selectManyFunc);
    }

    public static async Task<TAnswer> SelectManyAsync<TModel, TAnswer>(
        this Task<TModel> sourceTask,
        Func<TModel, Task<TAnswer>> selectManyFunc)
    {
        var model = await sourceTask.ConfigureAwait2(false);
        // The inner task from selectManyFunc is awaited as well, so the result is the inner value
        // rather than a nested task.
        return await selectManyFunc(model).ConfigureAwait2(false);
    }

    public static Task<TResult> SelectMany<TSource, TTask, TResult>(
        this Task<TSource> sourceTask,
        Func<TSource, Task<TTask>> selectManyFunc,
        Func<TSource, TTask, TResult> projectionFunc)
    {
        if (sourceTask == null)
        {
            throw new ArgumentNullException(nameof(sourceTask));
        }

        if (selectManyFunc == null)
        {
            throw new ArgumentNullException(nameof(selectManyFunc));
        }

        if (projectionFunc == null)
        {
            throw new ArgumentNullException(nameof(projectionFunc));
        }

        // This is the shape C# query syntax needs for two from clauses. For a source yielding 2, a
        // selectManyFunc yielding "x" and a projection that pairs them, the outer SelectMany
        // receives 2 and the inner one receives "x". FromResult then wraps projectionFunc(2, "x")
        // as the final result.
        return SelectMany(sourceTask, source => SelectMany(selectManyFunc(source), tmdl => FromResult(projectionFunc(source, tmdl))));
    }

    public static Task<TA> SelectMany2<TM, TA>(
        this Task<TM> task,
        Func<TM, Task<TA>> selector)
    {
        return SelectMany(task, selector);
    }

    public static Task<TModel> Timeout<TModel>(this Task<TModel> task, TimeSpan timeout)
    {
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        // tcs is the task handed back to the caller; the original task's continuation and the
        // timer's continuation both target it.
        var tcs = new TaskCompletionSource<TModel>();

        task.ContinueWithResult2(
            t =>
            {
                TaskCompletionSourceExtensions.CompleteFromTaskWithResult(tcs, t);
                return Unit.Default;
            });
        // The int cast truncates TotalMilliseconds, so a 1.9 ms timeout becomes 1 ms.
        Task delay = TaskUtilities.Delay((int)timeout.TotalMilliseconds);
        // The timer is not stopped when the task finishes first. If tcs is already completed, this
        // TrySetException returns false and changes nothing.
        delay.ContinueWithResult(t => tcs.TrySetException(new TimeoutException()));
        return tcs.Task;
    }

    public static Task Timeout2(this Task task, TimeSpan timeout)
    {
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        // A task that has already completed is returned as it is, with no wrapper and no timer.
        if (task.IsCompleted)
        {
            return task;
        }

        var tcs = new TaskCompletionSource<object>();

        task.ContinueWithAction(
            t =>
            {
                TaskCompletionSourceExtensions.CompleteFromTask(tcs, t);
            });
        Task delay = TaskUtilities.Delay((int)timeout.TotalMilliseconds);
        delay.ContinueWithResult(t => tcs.TrySetException(new TimeoutException()));
        return tcs.Task;
    }

    public static Task<TModel> Timeout<TModel>(this Task<TModel> task, int milliseconds)
    {
        if (milliseconds < -1)
        {
            throw new ArgumentOutOfRangeException(nameof(milliseconds));
        }

        // Values below -1 are rejected first. For example, 250 becomes a 250 ms TimeSpan, and -1
        // passes through as a -1 ms TimeSpan whose cast gives -1 for TaskUtilities.Delay.
        var timeout = new TimeSpan(0, 0, 0, 0, milliseconds);
        return task.Timeout(timeout);
    }

    public static Task Timeout2(this Task task, int milliseconds)
    {
        if (milliseconds < -1)
        {
            throw new ArgumentOutOfRangeException(nameof(milliseconds));
        }

        var timeout = new TimeSpan(0, 0, 0, 0, milliseconds);
        return task.Timeout2(timeout);
    }

    public static Task<TModel> WithCancellation<TModel>(this Task<TModel> task, CancellationToken cancellationToken)
    {
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        // A completed task, or the default CancellationToken.None, which can never be canceled,
        // needs no wrapper, so the original task is returned.
        if (task.IsCompleted || cancellationToken.Equals(CancellationToken.None))
        {
            return task;
        }

        // A token that is already canceled throws OperationCanceledException synchronously here
        // instead of producing a canceled task.
        cancellationToken.ThrowIfCancellationRequested();

        var tcs = new TaskCompletionSource<TModel>();
        // A cancellation only cancels the returned task through TrySetCanceled; the underlying
        // task keeps running.
        var registration = cancellationToken.Register(() => tcs.TrySetCanceled());

        task.ContinueWithResult2(
            resultTask =>
            {
                // Disposing the registration once the task finishes detaches the callback from the
                // token, so a long-lived token does not keep tcs reachable.
                registration.Dispose();
                TaskCompletionSourceExtensions.CompleteFromTaskWithResult(tcs, resultTask);
                return Unit.Default;
            });
        return tcs.Task;
    }

    public static Task WithCancellation2(this Task task, CancellationToken cancellationToken)
    {
        if (task == null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        if (task.IsCompleted || cancellationToken.Equals(CancellationToken.None))
        {
            return task;
        }

        cancellationToken.ThrowIfCancellationRequested();

        var tcs = new TaskCompletionSource<object>();
        var registration = cancellationToken.Register(() => tcs.TrySetCanceled());

        task.ContinueWithAction(
            resultTask =>
            {
                registration.Dispose();
                TaskCompletionSourceExtensions.CompleteFromTask(tcs, resultTask);
            });
        return tcs.Task;
    }

    private static Task ContinueWithCore(
        Task task,
        Action<Task> continuation,
        CancellationToken cancellationToken,
        TaskContinuationOptions continuationOptions)
    {
        // Passing TaskScheduler.Default explicitly keeps continuations off TaskScheduler.Current,
        // which ContinueWith would otherwise use.
        return task.ContinueWith(continuation, cancellationToken, continuationOptions, TaskScheduler.Default);
    }

    private static Task<TResult> ContinueWithCore<TResult>(
        Task task,
        Func<Task, TResult> continuation,
        CancellationToken cancellationToken,
        TaskContinuationOptions continuationOptions)
    {
        return task.ContinueWith(continuation, cancellationToken, continuationOptions, TaskScheduler.Default);
    }

    private static Task<TResult> ContinueWithCore<TSource, TResult>(
        Task<TSource> task,
        Func<Task<TSource>, TResult> continuation,
        CancellationToken cancellationToken,
        TaskContinuationOptions continuationOptions)
    {
        return task.ContinueWith(continuation, cancellationToken, continuationOptions, TaskScheduler.Default);
    }

    private static void EnsureRanToCompletion(this Task task)
    {
        if (task.Status != TaskStatus.RanToCompletion)
        {
            // The message carries the status, for example "Unexpected task state: Canceled".
            throw new InvalidOperationException("Unexpected task state: " + task.Status);
        }
    }
}
