/*
 * Holds the fields of a received session ticket: lifetime, age-add value, nonce and ticket bytes,
 * all fixed after construction.
 */
using System;

internal class NewSessionTicket
{
	uint lifetime;
	uint ageAdd;
	ByteSegment<byte> ticketNonce;
	ByteSegment<byte> ticket;
	public NewSessionTicket(uint lifetime, uint ageAdd, ByteSegment<byte> ticketNonce, ByteSegment<byte> ticket)
	{
		// Only the ticket must be non-empty. An empty nonce and a zero lifetime or age-add are
		// accepted.
		if (ticket.IsEmpty)
			throw new System.ArgumentException("ticket");
		Lifetime = lifetime;
		AgeAdd = ageAdd;
		TicketNonce = ticketNonce;
		Ticket = ticket;
	}
	public uint Lifetime { get { return lifetime; } private set { lifetime = value; } }
	public uint AgeAdd { get { return ageAdd; } private set { ageAdd = value; } }
	public ByteSegment<byte> TicketNonce { get { return ticketNonce; } private set { ticketNonce = value; } }
	public ByteSegment<byte> Ticket { get { return ticket; } private set { ticket = value; } }
}
