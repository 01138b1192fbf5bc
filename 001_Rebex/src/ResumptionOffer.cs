/*
 * Carries a rewritten ClientHello together with the tickets whose binders it contains. Both values
 * are required and cannot change after construction.
 */
using System;
using Rebex.Security.Cryptography;

internal class ResumptionOffer
{
	public ResumptionOffer(ClientHelloMessage newClientHelloMessage, System.Collections.Generic.IEnumerable<PskTicketWithKeySchedule> ticketsWithEarlySecrets)
	{
		if (newClientHelloMessage == null)
		{
			throw new ArgumentNullException("newClientHelloMessage");
		}
		if (ticketsWithEarlySecrets == null)
		{
			throw new ArgumentNullException("ticketsWithEarlySecrets");
		}
		NewClientHelloMessage = newClientHelloMessage;
		TicketsWithEarlySecrets = ticketsWithEarlySecrets;
	}

	public ClientHelloMessage NewClientHelloMessage { get; private set; }

	public System.Collections.Generic.IEnumerable<PskTicketWithKeySchedule> TicketsWithEarlySecrets { get; private set; }
}
