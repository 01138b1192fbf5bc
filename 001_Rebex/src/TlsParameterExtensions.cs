/*
 * Turns the flag sets stored on TlsParameters into ordered arrays of TLS 1.3 cipher suites, named
 * groups, signature schemes and protocol versions. Each of the first three getters walks a fixed
 * master list in its own order and maps each entry to a flag through a private switch. An entry is
 * kept when that flag overlaps the enabled set and any platform availability check passes. If
 * nothing remains, initializeEnabledEntities fails the handshake. GetProtocolVersions tests
 * version flags directly and returns an empty array instead of throwing.
 */
using System;
using System.Collections.Generic;
using Rebex.Net;
using Rebex.Security.Cryptography;

/// <summary>
/// Provides helper extension methods for <see cref="TlsParameters"/>.
/// </summary>
/// <exclude />
internal static class TlsParameterExtensions {
	
	
	/// <summary>
	/// Determines whether the <see cref="TlsParameters"/> contains the specified version.
	/// </summary>
	/// <exclude />
	/// <param name="parameters">The source <see cref="TlsParameters"/>.</param>
	/// <param name="versionToVerify">The version to verify.</param>
	public static bool IsVersionEnabled(this TlsParameters parameters, TlsVersion versionToVerify) {
		// Any overlap is enough: passing TLS12 combined with TLS13 returns true when only TLS13 is
		// enabled.
		return (parameters.Version & versionToVerify) != TlsVersion.None;
	}

	/// <summary>
	/// Only the two AES-GCM suites have their own flag; the CCM and ChaCha20 suites listed in
	/// all_cipher_suites fall to the default branch.
	/// </summary>
	private static ReadOptions MapCipherSuite(CipherSuite2 cipherSuite) {
		switch (cipherSuite) {
			case CipherSuite2.Aes128GcmSha256:
				return ReadOptions.Buffered;
			case CipherSuite2.Aes256GcmSha384:
				return ReadOptions.Peek;
			default:
				return ReadOptions.None;
		}
	}

	/// <summary>
	/// The FFDHE groups use Option1 to Option5, the same five flags GetNamedGroups can strip; X448
	/// has no case and maps to None.
	/// </summary>
	private static CipherFeatures MapNamedGroup(NamedGroup namedGroup) {
		switch (namedGroup) {
			case NamedGroup.Secp256r1:
				return CipherFeatures.Option6;
			case NamedGroup.Secp384r1:
				return CipherFeatures.Option7;
			case NamedGroup.Secp521r1:
				return CipherFeatures.Option8;
			case NamedGroup.X25519:
				return CipherFeatures.Option9;
			case NamedGroup.Ffdhe2048:
				return CipherFeatures.Option1;
			case NamedGroup.Ffdhe3072:
				return CipherFeatures.Option2;
			case NamedGroup.Ffdhe4096:
				return CipherFeatures.Option3;
			case NamedGroup.Ffdhe6144:
				return CipherFeatures.Option4;
			case NamedGroup.Ffdhe8192:
				return CipherFeatures.Option5;
			default:
				return CipherFeatures.None;
		}
	}

	/// <summary>
	/// Option numbers do not follow the enum order. For example, RsaPkcs1Sha1 maps to Option14 and
	/// Ed25519 to Option13, while Ed448 has no case and maps to None.
	/// </summary>
	private static ProtocolOptions MapSignatureScheme(SignatureScheme signatureScheme) {
		switch (signatureScheme) {
			case SignatureScheme.RsaPkcs1Sha1:
				return ProtocolOptions.Option14;
			case SignatureScheme.EcdsaSha1:
				return ProtocolOptions.Option15;
			case SignatureScheme.RsaPkcs1Sha256:
				return ProtocolOptions.Option1;
			case SignatureScheme.EcdsaSecp256r1Sha256:
				return ProtocolOptions.Option4;
			case SignatureScheme.RsaPkcs1Sha384:
				return ProtocolOptions.Option2;
			case SignatureScheme.EcdsaSecp384r1Sha384:
				return ProtocolOptions.Option5;
			case SignatureScheme.RsaPkcs1Sha512:
				return ProtocolOptions.Option3;
			case SignatureScheme.EcdsaSecp521r1Sha512:
				return ProtocolOptions.Option6;
			case SignatureScheme.RsaPssRsaeSha256:
				return ProtocolOptions.Option7;
			case SignatureScheme.RsaPssRsaeSha384:
				return ProtocolOptions.Option8;
			case SignatureScheme.RsaPssRsaeSha512:
				return ProtocolOptions.Option9;
			case SignatureScheme.Ed25519:
				return ProtocolOptions.Option13;
			case SignatureScheme.RsaPssPssSha256:
				return ProtocolOptions.Option10;
			case SignatureScheme.RsaPssPssSha384:
				return ProtocolOptions.Option11;
			case SignatureScheme.RsaPssPssSha512:
				return ProtocolOptions.Option12;
			default:
				return ProtocolOptions.None;
		}
	}

	/// <summary>
	/// Gets enabled cipher suites from the <see cref="TlsParameters"/>.
	/// </summary>
	/// <exception cref="TlsException">Thrown when all usable cipher suites have been disabled.</exception>
	/// <exclude />
	/// <param name="parameters">The <see cref="TlsParameters"/> to get data from.</param>
	/// <returns>Collection of enabled cipher suites.</returns>
	public static CipherSuite2[] GetCipherSuites(this TlsParameters parameters) {
		// Worked example: with the enabled flags set to Peek alone, and Peek sharing no bit with
		// Buffered, Aes128GcmSha256 maps to Buffered and is dropped, while Aes256GcmSha384 maps to
		// Peek and is kept, giving [Aes256GcmSha384].
		ReadOptions enabledCipherSuites = parameters.Tls13CipherSuites;

		return initializeEnabledEntities(
			all_cipher_suites,
			item => (MapCipherSuite(item) & enabledCipherSuites) != 0,
			"All usable cipher suites have been disabled.");
	}

	/// <summary>
	/// Gets enabled named groups (curves) from the <see cref="TlsParameters"/>.
	/// </summary>
	/// <exception cref="TlsException">Thrown when all usable named groups have been disabled.</exception>
	/// <exclude />
	/// <param name="parameters">The <see cref="TlsParameters"/> to get data from.</param>
	/// <returns>Collection of enabled named groups (curves).</returns>
	public static NamedGroup[] GetNamedGroups(this TlsParameters parameters) {
		CipherFeatures enabledGroups = parameters.Tls13NamedGroups;
		// When FeatureFlags.IsDisabledForLegacy is false, the five FFDHE flags are cleared from
		// this local copy, so those groups are filtered out whatever the parameters hold; the
		// parameters themselves are not changed.
		if (!FeatureFlags.IsDisabledForLegacy)
			enabledGroups &= ~(CipherFeatures.Option1 | CipherFeatures.Option2 | CipherFeatures.Option3
				| CipherFeatures.Option4 | CipherFeatures.Option5);

		// These three checks run once, before filtering, because they also choose the error
		// message: if none passes, the exception says elliptic curve support is missing rather
		// than that the groups were disabled.
		var secp256r1Enabled = parameters.IsSupported(ErrorReason.Timeout, TlsProtocol.TLS13);
		var secp384r1Enabled = parameters.IsSupported(ErrorReason.Protocol, TlsProtocol.TLS13);
		var secp521r1Enabled = parameters.IsSupported(ErrorReason.Certificate, TlsProtocol.TLS13);

		var errorMessage = !(secp256r1Enabled | secp384r1Enabled | secp521r1Enabled)
			? "TLS 1.3 requires elliptic curve cryptography, which needs a plugin on this platform. " +
				"See https://www.rebex.net/kb/elliptic-curve-plugins/ for more information."
			: "All usable named groups have been disabled.";

		return initializeEnabledEntities(
			all_named_groups,
			item => {
				// A group must first be enabled by flag. The switch then adds an availability
				// check: the three NIST curves reuse the values computed above, X25519 is queried
				// on each call, and the FFDHE groups need no further check.
				if ((MapNamedGroup(item) & enabledGroups) == 0)
					return false;

				switch (item) {
					case NamedGroup.Secp256r1:
						return secp256r1Enabled;
					case NamedGroup.Secp384r1:
						return secp384r1Enabled;
					case NamedGroup.Secp521r1:
						return secp521r1Enabled;
					case NamedGroup.X25519:
						return parameters.IsSupported(ErrorReason.Network, TlsProtocol.TLS13);
					default:
						return true;
				}
			},
			errorMessage);
	}

	/// <summary>
	/// Gets enabled signature algorithms from the <see cref="TlsParameters"/>.
	/// </summary>
	/// <exception cref="TlsException">Thrown when all usable signature algorithms have been disabled.</exception>
	/// <exclude />
	/// <param name="parameters">The <see cref="TlsParameters"/> to get data from.</param>
	/// <returns>Collection of enabled signature algorithms.</returns>
	public static SignatureScheme[] GetSignatureAlgorithms(this TlsParameters parameters) {
		ProtocolOptions enabledSchemes = parameters.Tls13SignatureSchemes;

		return initializeEnabledEntities(
			all_signature_schemes,
			item => {
				if ((MapSignatureScheme(item) & enabledSchemes) == 0)
					return false;

				switch (item) {
					case SignatureScheme.EcdsaSecp256r1Sha256:
						// Each ECDSA scheme is kept only if its curve, given by object identifier,
						// is available for ECDsa; Ed25519 asks the same for EdDSA. RSA schemes
						// need only their flag.
						return parameters.IsCurveAvailable(AsymmetricKeyAlgorithmId.ECDsa, "1.2.840.10045.3.1.7");
					case SignatureScheme.EcdsaSecp384r1Sha384:
						return parameters.IsCurveAvailable(AsymmetricKeyAlgorithmId.ECDsa, "1.3.132.0.34");
					case SignatureScheme.EcdsaSecp521r1Sha512:
						return parameters.IsCurveAvailable(AsymmetricKeyAlgorithmId.ECDsa, "1.3.132.0.35");
					case SignatureScheme.Ed25519:
						return parameters.IsCurveAvailable(AsymmetricKeyAlgorithmId.EdDsa, "1.3.101.112");
					default:
						return true;
				}
			},
			"All usable signature algorithms have been disabled.");
	}

	/// <summary>
	/// Keeps the source order, so the master arrays below fix the order of every result. If the
	/// filter rejects every item, a TlsException with a HandshakeFailure alert and the given
	/// message is thrown, so callers never receive an empty array.
	/// </summary>
	private static T[] initializeEnabledEntities<T>(T[] collectionToProcess, Func<T, bool> filter,
		string exceptionIfNoneIncluded) {
		var items = new List<T>();

		foreach (var item in collectionToProcess)
			if (filter(item))
				items.Add(item);

		if (items.Count == 0)
			throw new TlsException(SignatureKind.Dsa, AlertDescription.HandshakeFailure, exceptionIfNoneIncluded, (Exception) null);

		return items.ToArray();
	}

	/// <summary>
	/// Gets collection of TLS protocol versions used for handshake.
	/// </summary>
	/// <exclude />
	/// <param name="parameters">The <see cref="TlsParameters"/> to get data from.</param>
	/// <returns>Collection of TLS protocol versions.</returns>
	public static ProtocolVersion[] GetProtocolVersions(this TlsParameters parameters) {
		// Versions are added highest first; for example, TLS12 with TLS10 enabled gives [Tls12,
		// Tls10]. With no version enabled the result is an empty array, not an exception.
		var enabledVersions = parameters.Version;
		var versions = new List<ProtocolVersion>();
		if ((enabledVersions & TlsVersion.TLS13) != 0)
			versions.Add(ProtocolVersion.Tls13);

		if ((enabledVersions & TlsVersion.TLS12) != 0)
			versions.Add(ProtocolVersion.Tls12);

		if ((enabledVersions & TlsVersion.TLS11) != 0)
			versions.Add(ProtocolVersion.Tls11);

		if ((enabledVersions & TlsVersion.TLS10) != 0)
			versions.Add(ProtocolVersion.Tls10);

		return versions.ToArray();
	}

	/// <summary>
	/// The position of a suite in this array sets its position in the array returned by
	/// GetCipherSuites.
	/// </summary>
	private static readonly CipherSuite2[] all_cipher_suites =
	{
		CipherSuite2.Aes128GcmSha256,
		CipherSuite2.Aes256GcmSha384,
		CipherSuite2.Aes128CcmSha256,
		CipherSuite2.Aes128Ccm8Sha256,
		CipherSuite2.ChaCha20Poly1305Sha256
	};

	/// <summary>
	/// FFDHE groups are listed first, so when their flags survive they precede the elliptic curve
	/// groups in the result.
	/// </summary>
	private static readonly NamedGroup[] all_named_groups =
	{
		NamedGroup.Ffdhe2048,
		NamedGroup.Ffdhe3072,
		NamedGroup.Ffdhe4096,
		NamedGroup.Ffdhe6144,
		NamedGroup.Ffdhe8192,
		NamedGroup.Secp256r1,
		NamedGroup.Secp384r1,
		NamedGroup.Secp521r1,
		NamedGroup.X448,
		NamedGroup.X25519,
	};

	/// <summary>
	/// Sets the order of the returned schemes; Ed448 is listed here but has no case in
	/// MapSignatureScheme.
	/// </summary>
	private static readonly SignatureScheme[] all_signature_schemes =
	{
		SignatureScheme.RsaPkcs1Sha1,
		SignatureScheme.RsaPkcs1Sha256,
		SignatureScheme.RsaPkcs1Sha384,
		SignatureScheme.RsaPkcs1Sha512,
		SignatureScheme.EcdsaSha1,
		SignatureScheme.EcdsaSecp256r1Sha256,
		SignatureScheme.EcdsaSecp384r1Sha384,
		SignatureScheme.EcdsaSecp521r1Sha512,
		SignatureScheme.RsaPssRsaeSha256,
		SignatureScheme.RsaPssRsaeSha384,
		SignatureScheme.RsaPssRsaeSha512,
		SignatureScheme.RsaPssPssSha256,
		SignatureScheme.RsaPssPssSha384,
		SignatureScheme.RsaPssPssSha512,
		SignatureScheme.Ed448,
		SignatureScheme.Ed25519
	};
}
