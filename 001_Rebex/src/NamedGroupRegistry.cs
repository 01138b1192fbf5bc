/*
 * Maps the supported TLS named groups to key descriptions. Four elliptic-curve groups map to ECDH
 * with a curve name, and five finite-field groups map to Diffie-Hellman with a DhKeySize. The
 * table is built once in the static constructor and is only read afterwards. GetNamedGroup is an
 * extension that looks a group up or throws NotSupportedException naming it. WhereEllipticCurve
 * filters a sequence by one bit of each group's numeric value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Security.Cryptography;

internal static class NamedGroupRegistry
{
	public const string NotSupportedMessage = "Named group is not supported ('{0}').";
	static readonly Dictionary<NamedGroup, SignatureKeyInfo> groups;
	static NamedGroupRegistry()
	{
		Dictionary<NamedGroup, SignatureKeyInfo> dictionary = new Dictionary<NamedGroup, SignatureKeyInfo>();
		dictionary.Add(NamedGroup.Secp256r1, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.ECDH, new NameValue("secp256r1")));
		dictionary.Add(NamedGroup.Secp384r1, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.ECDH, new NameValue("secp384r1")));
		dictionary.Add(NamedGroup.Secp521r1, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.ECDH, new NameValue("secp521r1")));
		dictionary.Add(NamedGroup.X25519, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.ECDH, new NameValue("curve25519")));
		dictionary.Add(NamedGroup.Ffdhe2048, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.DiffieHellman, new DhKeySize(2048)));
		dictionary.Add(NamedGroup.Ffdhe3072, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.DiffieHellman, new DhKeySize(3072)));
		dictionary.Add(NamedGroup.Ffdhe4096, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.DiffieHellman, new DhKeySize(4096)));
		dictionary.Add(NamedGroup.Ffdhe6144, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.DiffieHellman, new DhKeySize(6144)));
		dictionary.Add(NamedGroup.Ffdhe8192, new SignatureKeyInfo(AsymmetricKeyAlgorithmId.DiffieHellman, new DhKeySize(8192)));
		groups = dictionary;
	}
	public static SignatureKeyInfo GetNamedGroup(this NamedGroup namedGroup)
	{
		SignatureKeyInfo info;
		// A group missing from the table, even one defined in NamedGroup, ends in the exception
		// below. Its text comes from TlsValueHelper and is inserted into NotSupportedMessage.
		if (groups.TryGetValue(namedGroup, out info))
			return groups[namedGroup];
		object[] args = new object[1];
		args[0] = TlsValueHelper.GetNamedGroupDescription(namedGroup);
		string message = StringFormatter.Format(NotSupportedMessage, args);
		throw new System.NotSupportedException(message);
	}
	public static IEnumerable<NamedGroup> WhereEllipticCurve(this IEnumerable<NamedGroup> namedGroups)
	{
		if (namedGroups == null)
			throw new System.ArgumentNullException("namedGroups");
		// Keeps groups whose 0x100 bit is clear: a value of 23 is kept, while 256 (0x100) or 260
		// (0x104) is dropped. The filter is lazy, so the input is enumerated only when the result
		// is.
		return namedGroups.Where(group => ((ushort)group & 256) == 0);
	}
}
