/*
 * Implements the certificate steps of a TLS 1.3 handshake: building the Certificate message from a
 * local chain, signing and checking CertificateVerify data, and turning received certificate
 * entries back into a chain. Signing and verifying share one path: a role-dependent context prefix
 * is joined to the transcript hash by BuildSignedContent. The chosen SignatureScheme is then
 * mapped to format, hash and padding by the three public static lookups. The static scheme tables
 * and contexts are built once in the static constructor and only read afterwards. Every public
 * instance method first calls EnsureNotDisposed, so any call after Dispose throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rebex;
using Rebex.Net;
using Rebex.Security;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

/// <summary>
/// Certificate related operations of the TLS 1.3 handshake.
/// </summary>
internal class TlsCertificateHandler : ICertificateValidator, IDisposable
{
	#region CertificateVerify

	/// <summary>
	/// Message texts shared by the argument checks below, so signing and verifying report the same
	/// text for the same missing input.
	/// </summary>
	private const string CertificateVerifyMissingSignatureExceptionMessage =
		"No signature given.";

	private const string CertificateVerifyMissingCertificateExceptionMessage =
		"No certificate given.";

	private const string CertificateVerifyMissingTranscriptHashExceptionMessage =
		"No transcript hash given.";

	private const string CertificateVerifyCertificateSigningMissingKeyPairExceptionMessage =
		"The certificate has no associated private key.";

	private const string CertificateVerifyVerifierEmptyExceptionMessage =
		"Certificate verifier was not specified.";

	private const string CertificateVerifyNoSharedSignatureExceptionMessage =
		"Server and client have no common signature algorithm for CertificateVerify";

	/// <summary>
	/// Set only by Dispose once the Dispose(bool) hook has returned; read by EnsureNotDisposed.
	/// </summary>
	private bool disposed;

	/// <summary>
	/// Signature schemes a certificate key can sign with, keyed by key algorithm in
	/// GetSupportedSchemes; array order sets nothing, because CreateSignature keeps the peer's
	/// order.
	/// </summary>
	private static readonly SignatureScheme[] RsaSignatureSchemes;
	private static readonly SignatureScheme[] EcdsaSignatureSchemes;
	private static readonly SignatureScheme[] Ed25519SignatureSchemes;
	/// <summary>
	/// Holds a single default (zero) entry, so for an unknown key type the intersection in
	/// CreateSignature can only yield zero, which it rejects.
	/// </summary>
	private static readonly SignatureScheme[] DefaultSignatureSchemes;

	/// <summary>
	/// Each context is 64 space bytes, then the ASCII label, then one zero byte; the server label
	/// has 33 characters, so the prefix is 64 + 33 + 1 = 98 bytes.
	/// </summary>
	private static readonly byte[] ServerCertificateVerifyContext;
	private static readonly byte[] ClientCertificateVerifyContext;

	static TlsCertificateHandler()
	{
		RsaSignatureSchemes = new SignatureScheme[]
		{
			SignatureScheme.RsaPssPssSha256,
			SignatureScheme.RsaPssPssSha384,
			SignatureScheme.RsaPssPssSha512,
			SignatureScheme.RsaPssRsaeSha256,
			SignatureScheme.RsaPssRsaeSha384,
			SignatureScheme.RsaPssRsaeSha512,
		};
		EcdsaSignatureSchemes = new SignatureScheme[]
		{
			SignatureScheme.EcdsaSecp256r1Sha256,
			SignatureScheme.EcdsaSecp384r1Sha384,
			SignatureScheme.EcdsaSecp521r1Sha512,
		};
		Ed25519SignatureSchemes = new SignatureScheme[] { SignatureScheme.Ed25519 };
		DefaultSignatureSchemes = new SignatureScheme[1];

		ServerCertificateVerifyContext = Encoding.ASCII.GetBytes(new string(' ', 64) + "TLS 1.3, server CertificateVerify\0");
		ClientCertificateVerifyContext = Encoding.ASCII.GetBytes(new string(' ', 64) + "TLS 1.3, client CertificateVerify\0");
	}

	public TlsCertificateHandler()
	{
	}

	public virtual CertificateMessage BuildCertificateMessage(
		CertificateChain chain,
		CertificateCheckResult chainMode,
		VerificationMode role,
		ByteSegment<byte> certificateRequestContext)
	{
		EnsureNotDisposed();

		// Only a client may echo a certificate request context; a server Certificate message must
		// carry an empty one.
		switch (role)
		{
			case VerificationMode.Client:
				break;
			case VerificationMode.Server:
				if (!certificateRequestContext.IsEmpty)
					throw new ArgumentException("certificateRequestContext");
				break;
			default:
				throw new ArgumentOutOfRangeException("role");
		}

		ByteSegment<CertificateEntry> entries = SelectChainEntries(chain, chainMode);
		// Entries are copied into a new array so the message does not share storage with the
		// returned segment.
		return new CertificateMessage(certificateRequestContext, (ByteSegment<CertificateEntry>)entries.ToArray());
	}

	public virtual ByteSegment<CertificateEntry> SelectChainEntries(
		CertificateChain chain,
		CertificateCheckResult chainMode)
	{
		EnsureNotDisposed();

		if (chain == null)
			throw new ArgumentNullException("chain");
		if (chain.LeafCertificate == null)
			throw new IllegalParameterException("Chain doesn't contain Leaf certificate.");

		// How many certificates, counted from index 0, go on the wire, depending on how the chain
		// was checked.
		int count;
		switch (chainMode)
		{
			// With a root present, the last chain element is left out: for three certificates only
			// indexes 0 and 1 are sent. Math.Max keeps at least one entry when the chain has a
			// single element.
			case CertificateCheckResult.Valid:
				if (chain.RootCertificate != null)
					count = Math.Max(1, chain.Count - 1);
				else
					count = chain.Count;
				break;
			// Sends only the first certificate.
			case CertificateCheckResult.Invalid:
				count = 1;
				break;
			case CertificateCheckResult.Unknown:
				count = chain.Count;
				break;
			// Requires a root, then sends the whole chain including it.
			case CertificateCheckResult.Skipped:
				if (chain.RootCertificate == null)
					throw new IllegalParameterException("Chain doesn't contain Root certificate.");
				count = chain.Count;
				break;
			default:
				throw new ArgumentOutOfRangeException("chainMode");
		}

		List<CertificateEntry> entries = new List<CertificateEntry>();
		for (int i = 0; i < count; i++)
		{
			entries.Add(CreateCertificateEntry(chain[i]));
		}
		return (ByteSegment<CertificateEntry>)entries.ToArray();
	}

	public virtual SignedPayload CreateSignature(
		Certificate cert,
		IEnumerable<SignatureScheme> availableAlgorithms,
		ByteSegment<byte> transcriptHash,
		VerificationMode role)
	{
		EnsureNotDisposed();

		if (cert == null)
			throw new ArgumentNullException("cert");
		// An empty hash is rejected before any key work, as the signature would then cover only
		// the context.
		if (transcriptHash.IsEmpty)
			throw new IllegalParameterException(CertificateVerifyMissingTranscriptHashExceptionMessage);
		if (!cert.HasPrivateKey())
			throw new IllegalParameterException(CertificateVerifyCertificateSigningMissingKeyPairExceptionMessage);

		// Intersect keeps the order of availableAlgorithms, so the first peer-offered scheme that
		// the key type supports wins. If none match, FirstOrDefault gives zero. Example: peer
		// offers [Ed25519, EcdsaSecp256r1Sha256] and the certificate has an ECDSA key, which
		// yields EcdsaSecp256r1Sha256.
		SignatureScheme algorithm = availableAlgorithms.Intersect(GetSupportedSchemes(cert)).FirstOrDefault();
		if (algorithm == 0)
			throw new IllegalParameterException(CertificateVerifyNoSharedSignatureExceptionMessage);

		byte[] context;
		// The signer uses the context of its own role.
		switch (role)
		{
			case VerificationMode.Client:
				context = ClientCertificateVerifyContext;
				break;
			case VerificationMode.Server:
				context = ServerCertificateVerifyContext;
				break;
			default:
				throw new ArgumentOutOfRangeException("role");
		}

		byte[] content = BuildSignedContent(context, transcriptHash);
		SignatureParameters parameters = CreateSignatureParameters(algorithm);
		byte[] signature = cert.SignMessage(content, parameters);
		return new SignedPayload((ByteSegment<byte>)signature, algorithm);
	}

	public virtual CertificateChain ToCertificateChain(ByteSegment<CertificateEntry> entries)
	{
		EnsureNotDisposed();

		// An empty entry list means the peer sent no certificate, reported as a protocol parameter
		// error.
		if (entries.IsEmpty)
			throw new IllegalParameterException(CertificateVerifyMissingCertificateExceptionMessage);

		CertificateChain chain = new CertificateChain();
		foreach (CertificateEntry entry in entries)
		{
			byte[] data;
			switch (entry.EntryType)
			{
				case CertificateEntryType.X509:
					data = entry.CertificateData.ToArray();
					break;
				case CertificateEntryType.RawPublicKey:
					PublicKeyInfo keyInfo = new PublicKeyInfo();
					keyInfo.Load(new MemoryStream(entry.CertificateData.ToArray()));
					throw new NotSupportedException("Raw public key format is not supported.");
				default:
					throw new ArgumentOutOfRangeException("CertificateEntry.Type");
			}

			// Entries are added in received order, so the chain's first certificate is the first
			// entry on the wire.
			chain.Add(new Certificate(data));
		}
		return chain;
	}

	public virtual bool VerifySignature(
		Certificate cert,
		ByteSegment<byte> signature,
		SignatureScheme algorithm,
		ByteSegment<byte> transcriptHash,
		VerificationMode role)
	{
		EnsureNotDisposed();

		if (cert == null)
			throw new ArgumentNullException("cert");
		if (signature.IsEmpty)
			throw new IllegalParameterException(CertificateVerifyMissingSignatureExceptionMessage);
		if (transcriptHash.IsEmpty)
			throw new IllegalParameterException(CertificateVerifyMissingTranscriptHashExceptionMessage);

		byte[] context;
		// The role is the local side, and the signature comes from the peer, so the peer's context
		// is used. A client checks against the server context, and a server checks against the
		// client context.
		switch (role)
		{
			case VerificationMode.Client:
				context = ServerCertificateVerifyContext;
				break;
			case VerificationMode.Server:
				context = ClientCertificateVerifyContext;
				break;
			default:
				throw new ArgumentOutOfRangeException("role");
		}

		byte[] content = BuildSignedContent(context, transcriptHash);
		SignatureParameters parameters = CreateSignatureParameters(algorithm);
		// The result is false when the signature does not match. Argument and scheme problems
		// throw instead.
		return cert.VerifyMessage(content, signature.ToArray(), parameters);
	}

	public virtual CertificateChain SelectClientCertificate(
		ByteSegment<DistinguishedName> certificateAuthorities,
		VerificationMode role)
	{
		EnsureNotDisposed();
		return null;
	}

	public virtual TlsCertificateAcceptance AcceptServerChain(
		CertificateChain chain,
		ServerName2 serverName)
	{
		EnsureNotDisposed();
		throw new InvalidOperationException(
			CertificateVerifyVerifierEmptyExceptionMessage);
	}

	public void Dispose()
	{
		// Repeat calls do nothing. The flag is set only after Dispose(true) returns, so an
		// exception from an override leaves the instance undisposed.
		if (disposed)
			return;

		Dispose(true);
		disposed = true;
	}

	/// <summary>
	/// Override point for subclasses that own resources; the base class holds none.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
	}

	protected void EnsureNotDisposed()
	{
		if (disposed)
			TlsThrowHelper.ThrowDisposed(GetType());
	}

	private static byte[] BuildSignedContent(byte[] context, ByteSegment<byte> transcriptHash)
	{
		// Output length is context plus hash, for example 98 + 32 = 130 bytes with a SHA-256
		// transcript hash.
		byte[] content = new byte[context.Length + transcriptHash.Count];
		Buffer.BlockCopy(context, 0, content, 0, context.Length);
		// Copies from the segment's backing array at its offset, so only the segment's bytes are
		// included, not the whole array.
		Buffer.BlockCopy(transcriptHash.Array, transcriptHash.Offset, content, context.Length, transcriptHash.Count);
		return content;
	}

	/// <summary>
	/// The three lookups share the scheme list, so an unlisted scheme throws
	/// ArgumentOutOfRangeException and Ed448 throws NotSupportedException before any key is used.
	/// </summary>
	private static SignatureParameters CreateSignatureParameters(SignatureScheme algorithm)
	{
		SignatureParameters parameters = new SignatureParameters();
		parameters.Format = GetSignatureFormat(algorithm);
		parameters.HashAlgorithm = GetHashAlgorithm(algorithm);
		parameters.PaddingScheme = GetPaddingScheme(algorithm);
		return parameters;
	}

	private static CertificateEntry CreateCertificateEntry(Certificate cert)
	{
		// Each entry carries the DER certificate bytes with an empty request context and no
		// extensions.
		return new CertificateEntry(
			CertificateEntryType.X509,
			ByteSegment<byte>.Empty,
			(ByteSegment<byte>)cert.GetRawCertData(),
			ByteSegment<Extension>.Empty);
	}

	private static SignatureScheme[] GetSupportedSchemes(Certificate cert)
	{
		// Key types other than RSA, ECDSA and Ed25519 fall to the default table, which
		// CreateSignature then rejects.
		switch (cert.KeyAlgorithm)
		{
			case KeyAlgorithm.RSA:
				return RsaSignatureSchemes;
			case KeyAlgorithm.ECDsa:
				return EcdsaSignatureSchemes;
			case KeyAlgorithm.ED25519:
				return Ed25519SignatureSchemes;
			default:
				return DefaultSignatureSchemes;
		}
	}

	public static SignatureFormat GetSignatureFormat(
		SignatureScheme algorithm)
	{
		// RSA and ECDSA schemes use PKCS-encoded signatures, while Ed25519 uses the raw signature
		// bytes.
		switch (algorithm)
		{
			case SignatureScheme.RsaPkcs1Sha1:
			case SignatureScheme.EcdsaSha1:
			case SignatureScheme.RsaPkcs1Sha256:
			case SignatureScheme.EcdsaSecp256r1Sha256:
			case SignatureScheme.RsaPkcs1Sha384:
			case SignatureScheme.EcdsaSecp384r1Sha384:
			case SignatureScheme.RsaPkcs1Sha512:
			case SignatureScheme.EcdsaSecp521r1Sha512:
			case SignatureScheme.RsaPssRsaeSha256:
			case SignatureScheme.RsaPssRsaeSha384:
			case SignatureScheme.RsaPssRsaeSha512:
			case SignatureScheme.RsaPssPssSha256:
			case SignatureScheme.RsaPssPssSha384:
			case SignatureScheme.RsaPssPssSha512:
				return SignatureFormat.Pkcs;
			case SignatureScheme.Ed25519:
				return SignatureFormat.Raw;
			case SignatureScheme.Ed448:
				throw new NotSupportedException("ED448 algorithm is not supported.");
			default:
				throw new ArgumentOutOfRangeException(nameof(algorithm));
		}
	}

	public static SignaturePaddingScheme GetPaddingScheme(
		SignatureScheme algorithm)
	{
		// Only the RSA-PSS schemes need PSS padding. PKCS#1, ECDSA and Ed25519 all use the
		// default.
		switch (algorithm)
		{
			case SignatureScheme.RsaPkcs1Sha1:
			case SignatureScheme.RsaPkcs1Sha256:
			case SignatureScheme.RsaPkcs1Sha384:
			case SignatureScheme.RsaPkcs1Sha512:
				return SignaturePaddingScheme.Default;
			case SignatureScheme.RsaPssRsaeSha256:
			case SignatureScheme.RsaPssRsaeSha384:
			case SignatureScheme.RsaPssRsaeSha512:
			case SignatureScheme.RsaPssPssSha256:
			case SignatureScheme.RsaPssPssSha384:
			case SignatureScheme.RsaPssPssSha512:
				return SignaturePaddingScheme.Pss;
			case SignatureScheme.Ed448:
				throw new NotSupportedException("ED448 algorithm is not supported.");
			case SignatureScheme.EcdsaSha1:
			case SignatureScheme.EcdsaSecp256r1Sha256:
			case SignatureScheme.EcdsaSecp384r1Sha384:
			case SignatureScheme.EcdsaSecp521r1Sha512:
			case SignatureScheme.Ed25519:
				return SignaturePaddingScheme.Default;
			default:
				throw new ArgumentOutOfRangeException(nameof(algorithm));
		}
	}

	public static HashingAlgorithmId GetHashAlgorithm(SignatureScheme algorithm)
	{
		// The hash is taken from the scheme's suffix, for example RsaPssRsaeSha384 gives SHA384.
		// Ed25519 has no suffix and is mapped to SHA512.
		switch (algorithm)
		{
			case SignatureScheme.RsaPkcs1Sha1:
			case SignatureScheme.EcdsaSha1:
				return HashingAlgorithmId.SHA1;
			case SignatureScheme.RsaPkcs1Sha256:
			case SignatureScheme.EcdsaSecp256r1Sha256:
			case SignatureScheme.RsaPssRsaeSha256:
			case SignatureScheme.RsaPssPssSha256:
				return HashingAlgorithmId.SHA256;
			case SignatureScheme.RsaPkcs1Sha384:
			case SignatureScheme.EcdsaSecp384r1Sha384:
			case SignatureScheme.RsaPssRsaeSha384:
			case SignatureScheme.RsaPssPssSha384:
				return HashingAlgorithmId.SHA384;
			case SignatureScheme.RsaPkcs1Sha512:
			case SignatureScheme.EcdsaSecp521r1Sha512:
			case SignatureScheme.RsaPssRsaeSha512:
			case SignatureScheme.RsaPssPssSha512:
				return HashingAlgorithmId.SHA512;
			case SignatureScheme.Ed25519:
				return HashingAlgorithmId.SHA512;
			case SignatureScheme.Ed448:
				throw new NotSupportedException("ED448 algorithm is not supported.");
			default:
				throw new ArgumentOutOfRangeException(nameof(algorithm));
		}
	}
	#endregion
}
