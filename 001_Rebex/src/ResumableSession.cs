using System;
using System.Linq;

internal class ResumableSession
{
	public const long TwoPow32 = 4294967296L;
	public const int MaxTicketDays = 7;
	[Rebex.Utils.ReadOnlyField] PreSharedKey2 psk;
	readonly System.Func<System.DateTime> getUtcNow;
	[Rebex.Utils.ReadOnlyField] System.DateTime creationDate;
	[Rebex.Utils.ReadOnlyField] System.DateTime validTo;
	readonly ErrorPropagation usedFlag;
	string sessionId;
	NewSessionTicket sessionTicket;
	OriginalSessionData originalSessionData;
	public ResumableSession(NewSessionTicket newSessionTicket, OriginalSessionData tlsOriginalSessionData, PreSharedKey2 psk, System.Func<System.DateTime> getCurrentUtcDateTimeFunc)
	{
		if (newSessionTicket == null)
			throw new System.ArgumentNullException("newSessionTicket");
		if (tlsOriginalSessionData == null)
			throw new System.ArgumentNullException("tlsOriginalSessionData");
		if (getCurrentUtcDateTimeFunc == null)
			throw new System.ArgumentNullException("getCurrentUtcDateTimeFunc");
		if (!psk.IsValid)
			throw new System.ArgumentException("psk");
		string originalId = tlsOriginalSessionData.SessionId;
		ByteSegment<byte> ticket = newSessionTicket.Ticket;
		// The id joins the original session id with the Base64 form of the ticket bytes, so the
		// same ticket under two sessions gives different ids.
		SessionId = originalId + System.Convert.ToBase64String(ticket.ToArray());
		SessionTicket = newSessionTicket;
		this.psk = psk;
		getUtcNow = getCurrentUtcDateTimeFunc;
		OriginalSessionData = tlsOriginalSessionData;
		CreationDate = getCurrentUtcDateTimeFunc();
		System.DateTime lifetimeEnd = CreationDate.AddSeconds(newSessionTicket.Lifetime);
		// Expiry is the earlier of the ticket lifetime and seven days. A 3600-second lifetime ends
		// one hour after creation, while 700000 seconds is capped at 604800 seconds.
		System.DateTime maxEnd = CreationDate.AddDays(7d);
		ValidTo = lifetimeEnd < maxEnd ? lifetimeEnd : maxEnd;
		usedFlag = new ErrorPropagation();
	}
	public string SessionId { get { return sessionId; } private set { sessionId = value; } }
	public NewSessionTicket SessionTicket { get { return sessionTicket; } private set { sessionTicket = value; } }
	public OriginalSessionData OriginalSessionData { get { return originalSessionData; } private set { originalSessionData = value; } }
	public CertificateChainPair CertificatePair { get { return OriginalSessionData.CertificatePair; } }
	public PreSharedKey2 Psk { get { return psk; } }
	public System.DateTime CreationDate { get { return creationDate; } private set { creationDate = value; } }
	public System.DateTime ValidTo { get { return validTo; } private set { validTo = value; } }
	public System.TimeSpan Age { get { return getUtcNow() - creationDate; } }
	public uint ObfuscatedTicketAge
	{
		get
		{
			System.TimeSpan age = Age;
			// The cast to ulong drops fractional milliseconds.
			ulong ageInMilliseconds = (ulong)age.TotalMilliseconds;
			ulong obfuscatedAge = ageInMilliseconds + SessionTicket.AgeAdd;
			// The sum is reduced modulo 2^32. An age of 1500 ms with AgeAdd 4294967000 gives
			// 4294968500, which wraps to 1204.
			return (uint)(obfuscatedAge % (ulong)TwoPow32);
		}
	}
	/// <summary>
	/// The session is valid only strictly before ValidTo; at exactly ValidTo it counts as expired.
	/// </summary>
	public bool IsValid { get { return validTo > getUtcNow(); } }
	public bool IsExpired { get { return !(IsValid); } }
	public bool IsUsed { get { return usedFlag.IsSet; } }
	public bool TryMarkAsUsed()
	{
		// Delegates to the shared ErrorPropagation flag, which IsUsed also reads.
		return usedFlag.TrySet();
	}
	public override string ToString()
	{
		string format = "Id: {0}, CreationDate: {1}, ValidTo: {2}";
		object[] args = new object[3];
		args[0] = SessionId;
		args[1] = CreationDate;
		args[2] = ValidTo;
		return StringFormatter.Format(format, args);
	}
}
