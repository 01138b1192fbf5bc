/*
 * String identifiers in the form used by TLS application-layer protocol negotiation, covering HTTP
 * versions, SPDY, HTTP/2 over TLS and cleartext, STUN, WebRTC, FTP, mail, Sieve, CoAP and XMPP.
 * Being const, each value is copied into calling assemblies at compile time.
 */
using System;

internal static class ApplicationProtocols
{
	public const String Http09 = "http/0.9";

	public const String Http10 = "http/1.0";

	public const String Http11 = "http/1.1";

	public const String Spdy1 = "spdy/1";

	public const String Spdy2 = "spdy/2";

	public const String Spdy3 = "spdy/3";

	public const String StunTurn = "stun.turn";

	public const String StunNatDiscovery = "stun.nat-discovery";

	public const String H2 = "h2";

	public const String H2c = "h2c";

	public const String WebRtc = "webrtc";

	public const String CWebRtc = "c-webrtc";

	public const String Ftp = "ftp";

	public const String Imap = "imap";

	public const String Pop3 = "pop3";

	public const String ManageSieve = "managesieve";

	public const String Coap = "coap";

	public const String XmppClient = "xmpp-client";

	public const String XmppServer = "xmpp-server";
}
