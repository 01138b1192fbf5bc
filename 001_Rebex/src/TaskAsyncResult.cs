/*
 * Lets a Task stand in as an IAsyncResult that carries a caller-supplied state object. Completion
 * and the wait handle come straight from the task. AsyncState returns the supplied object rather
 * than the task's own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal class TaskAsyncResult : IAsyncResult
{
    private readonly IAsyncResult asyncResult;

    private readonly Task task;

    private readonly object state;

    public bool IsCompleted => asyncResult.IsCompleted;

    public WaitHandle AsyncWaitHandle => asyncResult.AsyncWaitHandle;

    public object AsyncState => state;

    public bool CompletedSynchronously => asyncResult.CompletedSynchronously;

    public Task Task => task;

    public TaskAsyncResult(Task sourceTask, object asyncState)
    {
        if (sourceTask == null)
        {
            throw new ArgumentNullException("task");
        }
        task = sourceTask;
        state = asyncState;
        asyncResult = sourceTask;
    }
}
