/*
 * Retry bookkeeping for an operation that yields an int: a buffer and length, a cancellation
 * token, attempt counts against a maximum, a mode and delay, and the errors gathered so far.
 * Outcomes are recorded as an error, a value, or either of the two.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal interface IRetryPolicy
{
	Task<int> ResultTask { get; }

	ByteSegment<byte> Buffer { get; }

	System.Int64 Length { get; }

	System.Threading.CancellationToken CancelToken { get; }

	bool IsReady { get; }

	int RetryCount { get; }

	int MaxRetries { get; }

	RetryMode Mode { get; }

	TimeSpan Delay { get; }

	IEnumerable<Exception> Errors { get; }

	Maybe<Exception> ErrorSource { get; }

	void Record(Either<Exception, Int32> outcome);

	void Record(Exception error);

	void Record(int value);

	void Reset();

	void Handle(Exception error);

	bool CanRetry();

	int ComputeDelay(int attempt);

	int NextAttempt();

	void AddPending(int count);
}
