/*
 * Turns received tickets into resumable sessions and prepares stored sessions for resumption.
 * ProtectRecord derives the resumption PSK from the key schedule's final secret, using the ticket
 * nonce as context, and stores it in a new ResumableSession. UnprotectRecords runs the client key
 * schedule for each stored session, using that session's PSK over a hash of the raw transcript,
 * and returns PskTicketWithKeySchedule results. Both methods throw after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Security.Cryptography;

internal class SessionTicketFactory : IRecordProtocol, System.IDisposable
{
	readonly IPrfProvider scheduleDeriver;
	readonly IHashProvider2 hashServiceProvider;
	readonly IKeyScheduler keyScheduleService;
	bool disposed;
	public SessionTicketFactory(IPrfProvider scheduleDeriver, IHashProvider2 hashServiceProvider, IKeyScheduler keyScheduleService)
	{
		if (scheduleDeriver == null)
			throw new System.ArgumentNullException("scheduleDeriver");
		if (hashServiceProvider == null)
			throw new System.ArgumentNullException("hashServiceProvider");
		if (keyScheduleService == null)
			throw new System.ArgumentNullException("keyScheduleService");
		this.scheduleDeriver = scheduleDeriver;
		this.hashServiceProvider = hashServiceProvider;
		this.keyScheduleService = keyScheduleService;
		disposed = false;
	}
	public ResumableSession ProtectRecord(NewSessionTicket newSessionTicket, CipherSuiteDescriptor keySchedule, OriginalSessionData originalSessionData)
	{
		EnsureNotDisposed();
		if (newSessionTicket == null)
			throw new System.ArgumentNullException("newSessionTicket");
		if (keySchedule == null)
			throw new System.ArgumentNullException("keySchedule");
		if (originalSessionData == null)
			throw new System.ArgumentNullException("originalSessionData");
		TrafficSecrets secrets = keySchedule.Kdf;
		HashingAlgorithm hashAlgorithm = new HashingAlgorithm(keySchedule.HashAlgorithm);
		try
		{
			// The output length comes from the hash information of the schedule's algorithm, cast
			// to int, so the derived length follows that algorithm.
			KeyDerivationRequest request = new KeyDerivationRequest((Secret)secrets.FinalSecret, Tls13Constants.ResumptionSecret, new HandshakeContext(newSessionTicket.TicketNonce), (int)HashingAlgorithmExtensions.GetHashInfo(hashAlgorithm), hashAlgorithm);
			Secret resumptionSecret = scheduleDeriver.ComputeVerifyData(request);
			// PreSharedKey2 rejects empty bytes, so an empty derived secret fails here.
			PreSharedKey2 psk = new PreSharedKey2(resumptionSecret.Bytes);
			ResumableSession session = new ResumableSession(newSessionTicket, originalSessionData, psk, UtcClock.GetUtcNow());
			return session;
		}
		finally
		{
			if (hashAlgorithm != null)
				((System.IDisposable)(hashAlgorithm)).Dispose();
		}
	}
	public System.Collections.Generic.IEnumerable<PskTicketWithKeySchedule> UnprotectRecords(System.Collections.Generic.IEnumerable<ResumableSession> sessionTickets, ByteSegment<byte> transcriptRawData)
	{
		EnsureNotDisposed();
		// ToArray builds every schedule now, while the disposal check above still holds, rather
		// than on later enumeration. An empty input yields an empty array.
		return sessionTickets.Select(ticket => BuildPskTicket(ticket, transcriptRawData)).ToArray();
	}
	public void Dispose()
	{
		disposed = true;
	}
	void EnsureNotDisposed()
	{
		if (disposed)
			TlsThrowHelper.ThrowDisposed(GetType());
	}
	PskTicketWithKeySchedule BuildPskTicket(ResumableSession sessionTicket, ByteSegment<byte> transcriptRawData)
	{
		// Each session is hashed with its own original algorithm, so sessions from different
		// handshakes can use different digests.
		HashingAlgorithmId hashAlgorithmId = sessionTicket.OriginalSessionData.HashAlgorithmId;
		IHashContext hash = hashServiceProvider.CreateHash(hashAlgorithmId);
		try
		{
			hash.Update(transcriptRawData);
			// The PSK converts to Ikm through PreSharedKey2, which throws for an invalid key.
			CipherSuiteDescriptor keyScheduleResult = keyScheduleService.Schedule(VerificationMode.Client, (Ikm)(sessionTicket.Psk), hash);
			PskTicketWithKeySchedule result = new PskTicketWithKeySchedule(sessionTicket, keyScheduleResult);
			return result;
		}
		finally
		{
			if (hash != null)
				hash.Dispose();
		}
	}
}
