/*
 * Extension methods complete a TaskCompletionSource with a result, an exception, a set of
 * exceptions or cancellation. Each has a Try form that reports success and a form that throws.
 * Each public completion call rents a pooled CompletionRecord holding the source and the outcome.
 * RunCompletion then counts callers per task id in a shared dictionary. Only the first caller on a
 * still-incomplete task queues the record to the thread pool, and every caller then waits on the
 * task. The CompleteFromTask variants instead copy the final state of an already finished task
 * directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

internal static class TaskCompletionSourceExtensions
{
    /// <summary>
    /// Thrown by the non-Try methods when this call did not run the completion itself. That happens
    /// when the task was already complete or another caller on the same task came first.
    /// </summary>
    public const string TaskAlreadyCompletedMessage = "An attempt was made to transition a task to a final state when it had already completed.";

    /// <summary>
    /// Count given to the first caller seen for a task id; a caller counts as first only when
    /// AddOrUpdate returns exactly this value.
    /// </summary>
    private const int InitialCallerCount = 1;

    /// <summary>
    /// Shared across all tasks and threads, this maps Task.Id to the number of RunCompletion calls
    /// made since the entry was created. The first caller removes the entry after its wait, so a
    /// later call on the same id starts again at 1.
    /// </summary>
    private static readonly ConcurrentDictionary<int, int> CallerCounts = new ConcurrentDictionary<int, int>();

    /// <summary>
    /// Cached delegates, so AddOrUpdate does not need a new delegate built from the method group on
    /// every call.
    /// </summary>
    private static readonly Func<int, int> AddCallerCount = CreateCallerCount;

    private static readonly Func<int, int, int> UpdateCallerCount = IncrementCallerCount;

    /// <summary>
    /// Cached WaitCallback handed to the thread-pool queue, with the record as its state.
    /// </summary>
    private static readonly WaitCallback ExecuteRecordCallback = ExecuteRecord;

    /// <summary>
    /// Returns true when this call queued the completion. Returns false when the task was already
    /// complete or another caller on the same task got there first.
    /// </summary>
    public static bool TryCompleteWithResult<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, TResult result)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        return RunCompletion(CompletionRecordBase.CreateTrySetResultRecord(taskCompletionSource, result), false);
    }

    /// <summary>
    /// Follows the same path as the Try form, but a call that did not queue the completion throws
    /// InvalidOperationException with TaskAlreadyCompletedMessage.
    /// </summary>
    public static void CompleteWithResult<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, TResult result)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        RunCompletion(CompletionRecordBase.CreateSetResultRecord(taskCompletionSource, result), true);
    }

    public static bool TryCompleteWithException<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, Exception exception)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        return RunCompletion(CompletionRecordBase.CreateTrySetExceptionRecord(taskCompletionSource, exception), false);
    }

    public static void CompleteWithException<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, Exception exception)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        RunCompletion(CompletionRecordBase.CreateSetExceptionRecord(taskCompletionSource, exception), true);
    }

    /// <summary>
    /// The exception sequence is stored in the record as given and passed to TrySetException only
    /// when the queued callback runs.
    /// </summary>
    public static bool TryCompleteWithExceptions<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, IEnumerable<Exception> exceptions)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        return RunCompletion(CompletionRecordBase.CreateTrySetExceptionsRecord(taskCompletionSource, exceptions), false);
    }

    public static void CompleteWithExceptions<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, IEnumerable<Exception> exceptions)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        RunCompletion(CompletionRecordBase.CreateSetExceptionsRecord(taskCompletionSource, exceptions), true);
    }

    /// <summary>
    /// Requests cancellation without a token. The result reports whether this call queued the
    /// completion, not whether TrySetCanceled succeeded.
    /// </summary>
    public static bool TryCompleteCancelled<TResult>(this TaskCompletionSource<TResult> taskCompletionSource)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        return RunCompletion(CompletionRecordBase.CreateTrySetCanceledRecord(taskCompletionSource), false);
    }

    public static void CompleteCancelled<TResult>(this TaskCompletionSource<TResult> taskCompletionSource)
    {
        if (taskCompletionSource == null)
        {
            throw new ArgumentNullException("taskCompletionSource");
        }

        RunCompletion(CompletionRecordBase.CreateSetCanceledRecord(taskCompletionSource), true);
    }

    /// <summary>
    /// Copies the outcome of a finished source task onto tcs without RunCompletion, so no caller
    /// counting, pooling or waiting happens. The constraint TSource : TResult lets the source
    /// result be assigned directly. An incomplete source throws ArgumentException, and the TrySet
    /// calls here ignore whether tcs was already complete.
    /// </summary>
    public static void CompleteFromTaskWithResult<TResult, TSource>(this TaskCompletionSource<TResult> tcs, Task<TSource> sourceTask) where TSource : TResult
    {
        if (tcs == null)
        {
            throw new ArgumentNullException("tcs");
        }

        if (sourceTask == null)
        {
            throw new ArgumentNullException("sourceTask");
        }

        if (!sourceTask.IsCompleted)
        {
            throw new ArgumentException("sourceTask");
        }

        if (tcs.TryPropagateFaultOrCancellation(sourceTask))
        {
            return;
        }

        // Reached only for a source that ran to completion, so reading Result neither blocks nor
        // throws.
        tcs.TrySetResult(sourceTask.Result);
    }

    /// <summary>
    /// A non-generic source task carries no value, so a successful source completes tcs with
    /// default(TResult), for example null for reference types or 0 for int.
    /// </summary>
    public static void CompleteFromTask<TResult>(this TaskCompletionSource<TResult> tcs, Task sourceTask)
    {
        if (tcs == null)
        {
            throw new ArgumentNullException("tcs");
        }

        if (sourceTask == null)
        {
            throw new ArgumentNullException("sourceTask");
        }

        if (!sourceTask.IsCompleted)
        {
            throw new ArgumentException("sourceTask");
        }

        if (tcs.TryPropagateFaultOrCancellation(sourceTask))
        {
            return;
        }

        tcs.TrySetResult(default(TResult));
    }

    /// <summary>
    /// Returns true when tcs received the fault or cancellation of sourceTask, and false when the
    /// source ran to completion and the caller must set the result. A fault passes the inner
    /// exceptions, so the AggregateException that tcs builds is not nested inside the source's
    /// AggregateException.
    /// </summary>
    private static bool TryPropagateFaultOrCancellation<TResult>(this TaskCompletionSource<TResult> tcs, Task sourceTask)
    {
        if (sourceTask.IsFaulted)
        {
            tcs.TrySetException(sourceTask.Exception.InnerExceptions);
            return true;
        }

        if (sourceTask.IsCanceled)
        {
            tcs.TrySetCanceled();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs one completion attempt and returns whether this call queued it. Example: two threads
    /// call at once on task id 7. The first gets count 1 and, if the task is incomplete, queues the
    /// record; the second gets 2, queues nothing and only waits. After the first has removed the
    /// entry, a third call on id 7 gets 1 again, but it sees IsCompleted and queues nothing.
    /// </summary>
    private static bool RunCompletion<TResult>(CompletionRecord<TResult> record, bool throwIfAlreadyCompleted)
    {
        TaskCompletionSource<TResult> taskSource = record.TaskSource;
        int taskId = taskSource.Task.Id;
        // Stores 1 for a new id or adds one to the stored count, and returns the value actually
        // stored for this call.
        int callerCount = CallerCounts.AddOrUpdate(taskId, AddCallerCount, UpdateCallerCount);
        bool isFirstCaller = callerCount == InitialCallerCount;
        // A first caller on an already completed task executes nothing and is treated like a late
        // caller below.
        bool shouldExecute = isFirstCaller && !taskSource.Task.IsCompleted;
        try
        {
            try
            {
                if (shouldExecute)
                {
                    // The completion runs on a thread-pool thread, not inline on the calling
                    // thread.
                    ThreadPoolQueue.QueueCallbackWithState(ExecuteRecordCallback, record);
                }

                // Every caller, including those that queued nothing, blocks here until the task
                // reaches a final state by any means.
                taskSource.Task.Wait();
            }
            catch (Exception exception)
            {
                // Wait throws an AggregateException for a faulted or canceled task. It is caught
                // here, so the task's outcome does not escape from a completion call.
                ObserveException(exception);
            }
        }
        finally
        {
            // This runs after the wait, so the record is reset and reused only once the task has
            // finished or the wait has thrown.
            record.ReturnToPool();
            // Only the caller that created the entry removes it. Later callers leave it, so the
            // count keeps rising while the first one is still waiting.
            if (isFirstCaller)
            {
                int removedCount;
                CallerCounts.TryRemove(taskId, out removedCount);
            }
        }

        // The result reflects whether this call queued the record, not what TryExecute returned on
        // the pool thread.
        if (shouldExecute)
        {
            return true;
        }

        if (throwIfAlreadyCompleted)
        {
            throw new InvalidOperationException(TaskAlreadyCompletedMessage);
        }

        return false;
    }

    /// <summary>
    /// Walks the InnerException chain until a TaskCanceledException with no inner exception or the
    /// end of the chain. It neither rethrows nor records anything.
    /// </summary>
    private static void ObserveException(Exception exception)
    {
        Exception current = exception;
        while (current != null)
        {
            if (current is TaskCanceledException && current.InnerException == null)
            {
                return;
            }

            current = current.InnerException;
        }
    }

    /// <summary>
    /// Add factory for AddOrUpdate: a task id seen for the first time starts at InitialCallerCount.
    /// </summary>
    private static int CreateCallerCount(int taskId)
    {
        return InitialCallerCount;
    }

    /// <summary>
    /// Update factory: an existing count such as 2 becomes 3; the task id is not used.
    /// </summary>
    private static int IncrementCallerCount(int taskId, int currentCount)
    {
        return currentCount + 1;
    }

    /// <summary>
    /// Thread-pool entry point; the state is the record queued by RunCompletion, and the bool
    /// returned by TryExecute is discarded.
    /// </summary>
    private static void ExecuteRecord(object state)
    {
        ((CompletionRecordBase)state).TryExecute();
    }

    /// <summary>
    /// Non-generic base, so the thread-pool callback can execute a record without knowing TResult.
    /// The static Create methods rent a record for the right TResult and fill in only the fields
    /// that its kind reads.
    /// </summary>
    private abstract class CompletionRecordBase
    {
        /// <summary>
        /// Capacity passed to each per-TResult pool.
        /// </summary>
        protected const int PoolCapacity = 10;

        public static CompletionRecord<TResult> CreateTrySetResultRecord<TResult>(TaskCompletionSource<TResult> taskSource, TResult result)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Result = result;
            record.Kind = CompletionKind.TrySetResult;
            return record;
        }

        /// <summary>
        /// The Set kinds call the throwing TaskCompletionSource methods when executed, so they
        /// throw on the pool thread if the source is already complete.
        /// </summary>
        public static CompletionRecord<TResult> CreateSetResultRecord<TResult>(TaskCompletionSource<TResult> taskSource, TResult result)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Result = result;
            record.Kind = CompletionKind.SetResult;
            return record;
        }

        public static CompletionRecord<TResult> CreateTrySetExceptionRecord<TResult>(TaskCompletionSource<TResult> taskSource, Exception exception)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Exception = exception;
            record.Kind = CompletionKind.TrySetException;
            return record;
        }

        public static CompletionRecord<TResult> CreateSetExceptionRecord<TResult>(TaskCompletionSource<TResult> taskSource, Exception exception)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Exception = exception;
            record.Kind = CompletionKind.SetException;
            return record;
        }

        public static CompletionRecord<TResult> CreateTrySetExceptionsRecord<TResult>(TaskCompletionSource<TResult> taskSource, IEnumerable<Exception> exceptions)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Exceptions = exceptions;
            record.Kind = CompletionKind.TrySetExceptions;
            return record;
        }

        public static CompletionRecord<TResult> CreateSetExceptionsRecord<TResult>(TaskCompletionSource<TResult> taskSource, IEnumerable<Exception> exceptions)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Exceptions = exceptions;
            record.Kind = CompletionKind.SetExceptions;
            return record;
        }

        public static CompletionRecord<TResult> CreateTrySetCanceledRecord<TResult>(TaskCompletionSource<TResult> taskSource)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Kind = CompletionKind.TrySetCanceled;
            return record;
        }

        public static CompletionRecord<TResult> CreateSetCanceledRecord<TResult>(TaskCompletionSource<TResult> taskSource)
        {
            CompletionRecord<TResult> record = RentRecord(taskSource);
            record.Kind = CompletionKind.SetCanceled;
            return record;
        }

        /// <summary>
        /// Each closed CompletionRecord&lt;TResult&gt; type has its own static pool, so records are
        /// never shared between result types.
        /// </summary>
        private static CompletionRecord<TResult> RentRecord<TResult>(TaskCompletionSource<TResult> taskSource)
        {
            CompletionRecord<TResult> record = CompletionRecord<TResult>.Pool.Rent();
            record.TaskSource = taskSource;
            return record;
        }

        public abstract bool TryExecute();

        public abstract void Reset();

        public abstract void ReturnToPool();

        protected CompletionRecordBase()
        {
        }

        /// <summary>
        /// None is the state after Reset; a record executed in this state throws from the default
        /// branch of TryExecute.
        /// </summary>
        public enum CompletionKind
        {
            None = 0,
            TrySetResult = 1,
            SetResult = 2,
            TrySetException = 3,
            SetException = 4,
            TrySetExceptions = 5,
            SetExceptions = 6,
            TrySetCanceled = 7,
            SetCanceled = 8
        }
    }

    /// <summary>
    /// Holds one pending completion: the target source, the kind, and whichever of result,
    /// exception or exception sequence that kind uses.
    /// </summary>
    private class CompletionRecord<TResult> : CompletionRecordBase
    {
        /// <summary>
        /// A static field of a generic class, so one pool exists per TResult. The reset delegate
        /// clears a record's references and the release delegate does nothing.
        /// </summary>
        private static readonly ObjectPool<CompletionRecord<TResult>> pool = new ObjectPool<CompletionRecord<TResult>>(
            PoolCapacity,
            CreateRecord,
            ResetRecord,
            ReleaseRecord);

        private TaskCompletionSource<TResult> taskSource;

        private TResult result;

        private CompletionKind kind;

        private Exception exception;

        private IEnumerable<Exception> exceptions;

        public TaskCompletionSource<TResult> TaskSource
        {
            get
            {
                return taskSource;
            }

            set
            {
                taskSource = value;
            }
        }

        public TResult Result
        {
            get
            {
                return result;
            }

            set
            {
                result = value;
            }
        }

        public CompletionKind Kind
        {
            get
            {
                return kind;
            }

            set
            {
                kind = value;
            }
        }

        public static ObjectPool<CompletionRecord<TResult>> Pool
        {
            get
            {
                return pool;
            }
        }

        public Exception Exception
        {
            get
            {
                return exception;
            }

            set
            {
                exception = value;
            }
        }

        public IEnumerable<Exception> Exceptions
        {
            get
            {
                return exceptions;
            }

            set
            {
                exceptions = value;
            }
        }

        /// <summary>
        /// Applies the stored outcome to TaskSource. Try kinds return the result of the TrySet
        /// call; Set kinds return false after calling the throwing method.
        /// </summary>
        public override bool TryExecute()
        {
            switch (Kind)
            {
                case CompletionKind.TrySetResult:
                    return TaskSource.TrySetResult(Result);

                case CompletionKind.SetResult:
                    TaskSource.SetResult(Result);
                    return false;

                case CompletionKind.TrySetException:
                    return TaskSource.TrySetException(Exception);

                case CompletionKind.SetException:
                    TaskSource.SetException(Exception);
                    return false;

                case CompletionKind.TrySetExceptions:
                    return TaskSource.TrySetException(Exceptions);

                case CompletionKind.SetExceptions:
                    TaskSource.SetException(Exceptions);
                    return false;

                case CompletionKind.TrySetCanceled:
                    return TaskSource.TrySetCanceled();

                case CompletionKind.SetCanceled:
                    TaskSource.SetCanceled();
                    return false;

                default:
                    throw new InvalidOperationException("Invalid operation.");
            }
        }

        /// <summary>
        /// Clears every reference so a pooled record does not keep the task source, result or
        /// exceptions alive, and sets Kind back to None.
        /// </summary>
        public override void Reset()
        {
            Kind = CompletionKind.None;
            TaskSource = null;
            Result = default(TResult);
            Exception = null;
            Exceptions = null;
        }

        /// <summary>
        /// Called from the finally block of RunCompletion, once for each rented record.
        /// </summary>
        public override void ReturnToPool()
        {
            pool.Return(this);
        }

        public CompletionRecord()
        {
        }

        private static CompletionRecord<TResult> CreateRecord()
        {
            return new CompletionRecord<TResult>();
        }

        private static void ResetRecord(CompletionRecord<TResult> record)
        {
            record.Reset();
        }

        /// <summary>
        /// Performs no action; clearing of fields is done by Reset.
        /// </summary>
        private static void ReleaseRecord(CompletionRecord<TResult> record)
        {
        }
    }
}
