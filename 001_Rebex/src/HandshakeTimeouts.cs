using System;

/// <summary>
/// Timeouts of a TLS connection: reading, writing, closing, and the interval a poll waits for data.
/// A value of zero or less (in milliseconds), int.MaxValue or TimeSpan.MaxValue means no timeout.
/// </summary>
internal class HandshakeTimeouts
{
	private const int DefaultPollIntervalMs = 100;

	private static readonly HandshakeTimeouts defaultTimeouts = new HandshakeTimeouts(System.Threading.Timeout.InfiniteTimeSpan);

	private readonly TimeSpan readTimeout;
	private readonly TimeSpan writeTimeout;
	private readonly TimeSpan closeTimeout;

	public HandshakeTimeouts(TimeSpan timeout)
	{
		readTimeout = Normalize(timeout);
		writeTimeout = readTimeout;
		closeTimeout = readTimeout;
	}

	public HandshakeTimeouts(int readTimeoutMs, int writeTimeoutMs, int closeTimeoutMs)
	{
		readTimeout = FromMilliseconds(readTimeoutMs);
		writeTimeout = FromMilliseconds(writeTimeoutMs);
		closeTimeout = FromMilliseconds(closeTimeoutMs);
	}

	/// <summary>
	/// Timeouts with no limits.
	/// </summary>
	public static HandshakeTimeouts Default
	{
		get { return defaultTimeouts; }
	}

	public TimeSpan ReadTimeout
	{
		get { return readTimeout; }
	}

	public TimeSpan WriteTimeout
	{
		get { return writeTimeout; }
	}

	public TimeSpan CloseTimeout
	{
		get { return closeTimeout; }
	}

	public TimeSpan PollInterval
	{
		get { return TimeSpan.FromMilliseconds(DefaultPollIntervalMs); }
	}

	/// <summary>
	/// The read timeout in milliseconds; int.MaxValue when there is none.
	/// </summary>
	public int Timeout
	{
		get { return IsInfinite(readTimeout) ? int.MaxValue : (int)readTimeout.TotalMilliseconds; }
	}

	private static TimeSpan FromMilliseconds(int milliseconds)
	{
		return milliseconds <= 0 || milliseconds == int.MaxValue
			? System.Threading.Timeout.InfiniteTimeSpan
			: TimeSpan.FromMilliseconds(milliseconds);
	}

	private static TimeSpan Normalize(TimeSpan timeout)
	{
		return timeout <= TimeSpan.Zero || timeout.TotalMilliseconds >= int.MaxValue
			? System.Threading.Timeout.InfiniteTimeSpan
			: timeout;
	}

	private static bool IsInfinite(TimeSpan timeout)
	{
		return timeout == System.Threading.Timeout.InfiniteTimeSpan;
	}
}
