/*
 * Builds the TLS 1.3 pre_shared_key extension for resumption. CreateResumptionOffer turns stored
 * sessions into tickets with key schedules through the record protocol. It then asks
 * CreatePskClientHello for one binder per ticket and wraps the resulting ClientHello together with
 * those tickets. CreateIdentities builds an extension with one identity and one binder per
 * session.
 */
using System.Collections.Generic;
using System.Linq;
using Rebex.Security.Cryptography;

internal static class PskBuilder
{
	public static Tls13Result<ResumptionOffer> CreateResumptionOffer(ClientHelloMessage clientHello,
		IEnumerable<ResumableSession> sessions,
		ByteSegment<PskIdentity> identities,
		IRecordProtocol recordProtocol,
		ISignatureCreator signatureCreator)
	{
		// An empty segment is passed as the second argument.
		IEnumerable<PskTicketWithKeySchedule> ticketsWithEarlySecrets = recordProtocol.UnprotectRecords(sessions, ByteSegment<byte>.Empty);

		Tls13Result<ClientHelloMessage> newClientHelloMessage = CreatePskClientHello(clientHello, ticketsWithEarlySecrets, identities, ByteSegment<byte>.Empty, signatureCreator);
		// The same ticket sequence that produced the binders is kept in the offer, so later code
		// can match a server's chosen identity to its key schedule.
		return ObservableExtensions.Select(newClientHelloMessage, message => new ResumptionOffer(message, ticketsWithEarlySecrets));
	}

	public static Tls13Result<ClientHelloMessage> CreatePskClientHello(ClientHelloMessage clientHello, IEnumerable<PskTicketWithKeySchedule> tickets, ByteSegment<PskIdentity> identities, ByteSegment<byte> truncatedClientHello, ISignatureCreator signatureCreator)
	{
		// The binders are computed over the given truncated ClientHello followed by the current
		// Binders bytes. With an empty truncated segment, only clientHello.Binders is used.
		ByteSegment<byte> truncatedBinders = ArrayHelper.Concat(truncatedClientHello, clientHello.Binders);
		IEnumerable<BinderSecretPair<BinderSecret, HashingAlgorithmId>> ticketHashes = tickets.Select(ticket => new BinderSecretPair<BinderSecret, HashingAlgorithmId>(ticket.KeyScheduleResult.Kdf.ServerSecret, ticket.RequiredHashAlgorithmId));
		// One binder is produced per ticket, in ticket order. Each is computed with that ticket's
		// ServerSecret and its own hash algorithm. identities is used as given, so its order must
		// match tickets for binder i to pair with identity i.
		PskBinder[] ticketPskBinders = ticketHashes.Select(pair => signatureCreator.CreateSignature(pair.BinderSecret, truncatedBinders, pair.RequiredHashAlgorithmId)).ToArray();

		PreSharedKeyExtension2 pskExtension = new PreSharedKeyExtension2(new PreSharedKeyExtension(identities, ticketPskBinders));
		Tls13Result<ClientHelloMessage> newClientHello = clientHello.AddPresharedKeyExtension(pskExtension);
		return newClientHello;
	}

	public static PreSharedKeyExtension2 CreateIdentities(IEnumerable<ResumableSession> sessions)
	{
		// sessions is enumerated twice, once here and once for the binders. Each pass must yield
		// the same sessions in the same order.
		PskIdentity[] identities = sessions.Select(session => new PskIdentity(session.SessionTicket.Ticket, session.ObfuscatedTicketAge)).ToArray();
		// Each binder is taken from the cached buffer for its session's hash algorithm, so binder
		// count and order follow the identities.
		PskBinder[] binders = sessions.Select(session => new PskBinder(HashingAlgorithmIdExtensions.GetCachedHashBuffer(session.OriginalSessionData.HashAlgorithmId))).ToArray();

		PreSharedKeyExtension psk = new PreSharedKeyExtension(identities, binders);
		PreSharedKeyExtension2 psk2 = new PreSharedKeyExtension2(psk, true);
		return psk2;
	}
}
