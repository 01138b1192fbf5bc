/*
 * Describes the full handshake that a resumable session came from: its serial number, certificate
 * chain pair, server names and hash algorithm. The constructor derives SessionId from the serial.
 * Equality and hashing use SessionId alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Security.Cryptography;

internal class OriginalSessionData : System.IEquatable<OriginalSessionData>
{
	public const string IdFormat = "##{0}-{1}##";
	string sessionId;
	long sessionSerial;
	CertificateChainPair certificatePair;
	ByteSegment<ServerName2> serverNames;
	HashingAlgorithmId hashAlgorithmId;
	public OriginalSessionData(long sessionSerial, CertificateChainPair certificatePair, ByteSegment<ServerName2> originalSessionServerNames, HashingAlgorithmId hashAlgorithmId)
	{
		if (certificatePair == null)
			throw new System.ArgumentNullException("certificatePair");
		IEnumerable<ServerName2> names = originalSessionServerNames;
		// Every server name must be set. An empty sequence passes this check.
		if (names.Any(name => !name.IsSet))
			throw new System.ArgumentException("originalSessionServerNames");
		// The certificate pair must carry a secondary chain, or the pair is rejected.
		if (!certificatePair.SecondaryChain.HasValue)
			throw new System.ArgumentException("certificatePair");
		SessionSerial = sessionSerial;
		object[] args = new object[2];
		args[0] = "TLS 1.3";
		args[1] = (object)SessionSerial;
		// With serial 42 this gives "##TLS 1.3-42##".
		SessionId = StringFormatter.Format(IdFormat, args);
		CertificatePair = certificatePair;
		ServerNames = originalSessionServerNames;
		HashAlgorithmId = hashAlgorithmId;
	}
	/// <summary>
	/// Unlike the other properties, this one has a public setter. Whatever value it holds is what
	/// Equals, GetHashCode and ToString use.
	/// </summary>
	public string SessionId { get { return sessionId; } set { sessionId = value; } }
	public long SessionSerial { get { return sessionSerial; } private set { sessionSerial = value; } }
	public CertificateChainPair CertificatePair { get { return certificatePair; } private set { certificatePair = value; } }
	public ByteSegment<ServerName2> ServerNames { get { return serverNames; } private set { serverNames = value; } }
	public HashingAlgorithmId HashAlgorithmId { get { return hashAlgorithmId; } private set { hashAlgorithmId = value; } }
	public bool Equals(OriginalSessionData other)
	{
		if (object.ReferenceEquals(null, (object)(other)))
			return false;
		if (object.ReferenceEquals((object)(this), (object)(other)))
			return true;
		return string.Equals(SessionId, other.SessionId);
	}
	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj))
			return false;
		if (object.ReferenceEquals((object)(this), obj))
			return true;
		// The types must match exactly, so this overload never treats an instance of a derived
		// type as equal to a base instance.
		if ((obj.GetType() != GetType()))
			return false;
		return Equals((OriginalSessionData)(obj));
	}
	public override int GetHashCode()
	{
		return SessionId.GetHashCode();
	}
	public override string ToString()
	{
		string format = "SessionId: {0}";
		object[] args = new object[1];
		args[0] = SessionId;
		return StringFormatter.Format(format, args);
	}
}
