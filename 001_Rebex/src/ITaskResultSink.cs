/*
 * Completes a TaskCompletionSource supplied by the caller with a result, with one or several
 * exceptions, or with cancellation. Each method is given the source it completes, so a single sink
 * can serve many sources; the Try variants report their outcome as a bool, and the Set variants
 * return nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal interface ITaskResultSink<TResult>
{
	bool TrySetResult(TResult result, TaskCompletionSource<TResult> source);

	void SetResult(TResult result, TaskCompletionSource<TResult> source);

	bool TrySetException(IEnumerable<Exception> exceptions, TaskCompletionSource<TResult> source);

	bool TrySetException(Exception exception, TaskCompletionSource<TResult> source);

	void SetException(IEnumerable<Exception> exceptions, TaskCompletionSource<TResult> source);

	void SetException(Exception exception, TaskCompletionSource<TResult> source);

	bool TrySetCanceled(TaskCompletionSource<TResult> source);

	void SetCanceled(TaskCompletionSource<TResult> source);
}
