/*
 * Builds a handler that logs a received ChangeCipherSpec record and yields an empty payload, and
 * provides the predicate that selects such records. The predicate and handler are meant to be
 * paired so matching records are consumed without producing data.
 */
using System;
using System.Threading.Tasks;
using Rebex;

internal static class CipherSpecHandlers
{
	private sealed class ChangeCipherSpecLogger
	{
		public ILogSink log;

		public Task<Tls13Result<ByteSegment<byte>>> LogChangeCipherSpec(Tls13Result<DeserializeRecordResult> record)
		{
			log.Write(LogLevel.Debug, "TLS", "CipherSpec:ChangeCipherSpec was received.");
			// The handler completes synchronously and always produces an empty segment, so a
			// ChangeCipherSpec record contributes no bytes downstream.
			return TaskExtensions2.FromResult(ObservableExtensions.ToDeferred(ByteSegment<byte>.Empty));
		}
	}

	public static Func<Tls13Result<DeserializeRecordResult>, Task<Tls13Result<ByteSegment<byte>>>> CreateChangeCipherSpecHandler(ILogSink log)
	{
		ChangeCipherSpecLogger logger = new ChangeCipherSpecLogger();
		// The closure object holds the sink for the returned delegate, so a null sink fails here
		// rather than when the first record arrives.
		logger.log = log ?? throw new ArgumentNullException("log");
		return logger.LogChangeCipherSpec;
	}

	public static bool IsChangeCipherSpec(Tls13Result<DeserializeRecordResult> record, ISessionContext session)
	{
		// A record with no value, or whose RecordType is not Success, is never treated as
		// ChangeCipherSpec.
		if (record.HasValue && record.Value.RecordType == EndpointRole.Success)
		{
			return record.Value.ContentType == ContentType2.ChangeCipherSpec;
		}
		return false;
	}
}
