/*
 * Identifiers the TLS 1.3 client and the crypto layer pass around: hash algorithms, asymmetric key
 * algorithms and the shape of a signature (encoding and padding).
 */
namespace Rebex.Security.Cryptography
{
	/// <summary>
	/// Hash algorithm identifiers. The names match the algorithm names of the platform.
	/// </summary>
	public enum HashingAlgorithmId
	{
		MD5 = 0x8003,
		SHA1 = 0x8004,
		SHA256 = 0x800C,
		SHA384 = 0x800D,
		SHA512 = 0x800E,
		SHA224 = 0x8010,
		MD4 = 0x8002,
		/// <summary>Flag combined with an identifier: use the implementation itself, not the one the machine configuration names.</summary>
		DisableDirectoryConfiguration = 0x10000000,
	}

	/// <summary>
	/// How a <see cref="HashingAlgorithm"/> uses its key.
	/// </summary>
	public enum HashingAlgorithmKeyMode
	{
		None = 0,
		HMAC = 1,
	}

	/// <summary>
	/// Asymmetric key algorithm identifiers.
	/// </summary>
	public enum AsymmetricKeyAlgorithmId
	{
		RSA = 1,
		DSA = 2,
		DiffieHellman = 3,
		ECDsa = 4,
		ECDH = 5,
		ECDiffieHellman = ECDH,
		EdDsa = 6,
	}

	/// <summary>
	/// Encoding of a signature.
	/// </summary>
	public enum SignatureFormat
	{
		/// <summary>The platform's default encoding (DER for ECDSA).</summary>
		Pkcs = 0,
		/// <summary>Raw concatenated values.</summary>
		Raw = 1,
	}

	/// <summary>
	/// Padding of an RSA signature.
	/// </summary>
	public enum SignaturePaddingScheme
	{
		/// <summary>PKCS #1 v1.5 for RSA; no padding for other algorithms.</summary>
		Default = 0,
		Pkcs1 = Default,
		/// <summary>RSASSA-PSS with MGF1 over the signature's hash and a salt of the hash length.</summary>
		Pss = 1,
	}
}

namespace Rebex.Security.Certificates
{
	/// <summary>
	/// Public key algorithm of a certificate.
	/// </summary>
	public enum KeyAlgorithm
	{
		Unsupported = 0,
		RSA = 1,
		DSA = 2,
		ECDsa = 3,
		ED25519 = 4,
	}

	/// <summary>
	/// Hash algorithm of an older TLS signature.
	/// </summary>
	public enum SignatureHashAlgorithm
	{
		MD5SHA1 = 0,
		MD5 = 1,
		SHA1 = 2,
		SHA224 = 3,
		SHA256 = 4,
		SHA384 = 5,
		SHA512 = 6,
		MD4 = 7,
	}

	/// <summary>
	/// Checks of the server certificate verification that are to be skipped.
	/// </summary>
	[System.Flags]
	public enum ValidationOptions
	{
		None = 0,
		AllowUnknownCa = 0x0100,
		IgnoreTimeNotValid = 0x0200,
		IgnoreCnNotMatch = 0x1000,
		IgnoreWrongUsage = 0x2000,
	}
}

namespace Rebex.Net
{
	/// <summary>
	/// The verdict on a server's certificate chain.
	/// </summary>
	public enum TlsCertificateAcceptance
	{
		Accept = 0,
		Accepted = Accept,
		Bad = 1,
		Unsupported = 2,
		Revoked = 4,
		Expired = 5,
		UnknownAuthority = 6,
	}
}
