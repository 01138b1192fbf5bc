/*
 * Extension methods on TaskFactory that start delegates and attach continuations that run once all
 * given tasks finish. The short overloads fill in CancellationToken.None and no creation or
 * continuation options, then forward to the longer ones. The longer ones check arguments and pin
 * scheduling to TaskScheduler.Default, so the ambient TaskScheduler.Current is not used.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal static class TaskFactoryExtensions
{
    public static Task<TResult> StartNew<TResult>(
        this TaskFactory taskFactory,
        Func<TResult> func)
    {
        // No three-argument instance overload of TaskFactory.StartNew accepts these arguments, so
        // this binds to the extension below.
        return taskFactory.StartNew(func, CancellationToken.None, TaskCreationOptions.None);
    }

    public static Task<TResult> StartNew<TResult>(
        this TaskFactory taskFactory,
        Func<TResult> func,
        CancellationToken cancellationToken,
        TaskCreationOptions creationOptions)
    {
        if (taskFactory == null)
        {
            throw new ArgumentNullException(nameof(taskFactory));
        }

        if (func == null)
        {
            throw new ArgumentNullException(nameof(func));
        }

        // Scheduling goes through Task.Factory rather than the receiving factory. taskFactory
        // therefore serves only as the extension target and the null check, and its own scheduler
        // and default options are not applied.
        return Task.Factory.StartNew(func, cancellationToken, creationOptions, TaskScheduler.Default);
    }

    public static Task StartNew(this TaskFactory taskFactory, Action action)
    {
        return taskFactory.StartNew(action, CancellationToken.None, TaskCreationOptions.None);
    }

    public static Task StartNew(
        this TaskFactory taskFactory,
        Action action,
        CancellationToken cancellationToken,
        TaskCreationOptions creationOptions)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        return Task.Factory.StartNew(action, cancellationToken, creationOptions, TaskScheduler.Default);
    }

    public static Task ContinueWhenAll(this TaskFactory taskFactory, Task[] tasks, Action<Task[]> continuationAction)
    {
        // This binds to the private overload below, which checks the arguments before anything is
        // scheduled.
        return taskFactory.ContinueWhenAll(tasks, continuationAction, CancellationToken.None, TaskContinuationOptions.None);
    }

    private static Task ContinueWhenAll(
        this TaskFactory taskFactory,
        Task[] tasks,
        Action<Task[]> continuationAction,
        CancellationToken cancellationToken,
        TaskContinuationOptions continuationOptions)
    {
        if (tasks == null)
        {
            throw new ArgumentNullException(nameof(tasks));
        }

        if (continuationAction == null)
        {
            throw new ArgumentNullException("action");
        }

        // This five-argument call binds to TaskFactory's own instance method, because instance
        // methods take precedence over extensions, so it does not recurse.
        return taskFactory.ContinueWhenAll(tasks, continuationAction, cancellationToken, continuationOptions, TaskScheduler.Default);
    }
}
