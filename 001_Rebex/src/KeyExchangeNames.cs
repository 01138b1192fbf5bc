/*
 * SSH algorithm name strings: Diffie-Hellman methods with fixed groups and with group exchange,
 * ECDH over the NIST P-256, P-384 and P-521 curves, Curve25519, and two AES-GCM cipher names.
 * Names carrying an @domain suffix are domain-scoped rather than standard names.
 */
using System;

internal static class KeyExchangeNames
{
	public const String DiffieHellmanGroup1Sha1 = "diffie-hellman-group1-sha1";

	public const String DiffieHellmanGroup14Sha1 = "diffie-hellman-group14-sha1";

	public const String DiffieHellmanGroupExchangeSha1 = "diffie-hellman-group-exchange-sha1";

	public const String DiffieHellmanGroupExchangeSha256 = "diffie-hellman-group-exchange-sha256";

	public const String EcdhSha2Nistp256 = "ecdh-sha2-nistp256";

	public const String EcdhSha2Nistp384 = "ecdh-sha2-nistp384";

	public const String EcdhSha2Nistp521 = "ecdh-sha2-nistp521";

	public const String Curve25519Sha256 = "curve25519-sha256@libssh.org";

	public const String Aes256GcmOpenSsh = "aes256-gcm@openssh.com";

	public const String Aes128GcmOpenSsh = "aes128-gcm@openssh.com";
}
