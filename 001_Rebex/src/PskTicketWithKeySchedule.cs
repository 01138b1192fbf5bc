/*
 * Pairs a resumable session with the key schedule result computed for it, and accepts only a
 * result whose Transform is KeyKind.Early. RequiredHashAlgorithmId reads through to the hash
 * algorithm of the session's original handshake, so it matches the algorithm recorded when that
 * session was built.
 */
using System;
using Rebex.Security.Cryptography;

internal sealed class PskTicketWithKeySchedule
{
	ResumableSession sessionTicket;
	CipherSuiteDescriptor keyScheduleResult;
	public PskTicketWithKeySchedule(ResumableSession sessionTicket, CipherSuiteDescriptor keyScheduleResult)
	{
		if (sessionTicket == null)
			throw new System.ArgumentNullException("sessionTicket");
		if (keyScheduleResult == null)
			throw new System.ArgumentNullException("keyScheduleResult");
		// Any other stage of the schedule is rejected here with ArgumentException.
		if ((keyScheduleResult.Transform != KeyKind.Early))
			throw new System.ArgumentException("keyScheduleResult");
		SessionTicket = sessionTicket;
		KeyScheduleResult = keyScheduleResult;
	}
	public ResumableSession SessionTicket { get { return sessionTicket; } private set { sessionTicket = value; } }
	public HashingAlgorithmId RequiredHashAlgorithmId { get { return SessionTicket.OriginalSessionData.HashAlgorithmId; } }
	public CipherSuiteDescriptor KeyScheduleResult { get { return keyScheduleResult; } private set { keyScheduleResult = value; } }
	public void ReleaseKeys()
	{
		((System.IDisposable)(KeyScheduleResult.Clone())).Dispose();
	}
	/// <summary>
	/// The session is formatted through its own ToString, which shows its id, creation date and
	/// expiry.
	/// </summary>
	public override string ToString()
	{
		string format = "PskTicketWithKeySchedule: RequiredHashAlgorithmId: {0}, SessionTicket: {1}";
		object[] args = new object[2];
		args[0] = RequiredHashAlgorithmId;
		args[1] = SessionTicket;
		return StringFormatter.Format(format, args);
	}
}
