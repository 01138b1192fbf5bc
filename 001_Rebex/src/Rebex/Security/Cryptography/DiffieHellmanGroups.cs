/*
 * The finite-field groups of RFC 7919 (ffdhe2048 to ffdhe8192) that TLS 1.3 negotiates by name.
 */
using System.Collections.Generic;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Parameters;

namespace Rebex.Security.Cryptography
{
	internal static class DiffieHellmanGroups
	{
		private static readonly Dictionary<NamedGroup, DHParameters> groups = new Dictionary<NamedGroup, DHParameters>
		{
			{ NamedGroup.Ffdhe2048, DHStandardGroups.rfc7919_ffdhe2048 },
			{ NamedGroup.Ffdhe3072, DHStandardGroups.rfc7919_ffdhe3072 },
			{ NamedGroup.Ffdhe4096, DHStandardGroups.rfc7919_ffdhe4096 },
			{ NamedGroup.Ffdhe6144, DHStandardGroups.rfc7919_ffdhe6144 },
			{ NamedGroup.Ffdhe8192, DHStandardGroups.rfc7919_ffdhe8192 },
		};

		/// <summary>
		/// Determines whether the group is one of the RFC 7919 groups.
		/// </summary>
		public static bool IsSupportedGroup(NamedGroup group)
		{
			return groups.ContainsKey(group);
		}

		/// <summary>
		/// Gets the prime and generator of an RFC 7919 group.
		/// </summary>
		public static DiffieHellmanParameters GetGroupParameters(NamedGroup group)
		{
			DHParameters parameters;
			if (!groups.TryGetValue(group, out parameters))
				throw new System.ArgumentOutOfRangeException("group");
			DiffieHellmanParameters result = new DiffieHellmanParameters();
			result.P = parameters.P.ToByteArrayUnsigned();
			result.G = parameters.G.ToByteArrayUnsigned();
			return result;
		}
	}
}
