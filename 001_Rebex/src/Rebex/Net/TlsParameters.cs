/*
 * Settings of a TLS connection: enabled versions, TLS 1.3 cipher suites, groups and signature
 * schemes, the server name to check, the session to resume, and the handlers that verify the
 * server's certificate and pick the client's. A socket works with a copy marked as in use.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

namespace Rebex.Net
{
	/// <summary>
	/// Parameters of a TLS connection.
	/// </summary>
	public class TlsParameters
	{
		private const string Ed25519Oid = "1.3.101.112";

		private TlsVersion version;
		private TlsConnectionEnd entity;
		private TlsOptions options;
		private string commonName;
		private CertificateChain certificate;
		private TlsSession session;
		private ICertificateVerifier certificateVerifier;
		private ICertificateRequestHandler certificateRequestHandler;
		private ReadOptions tls13CipherSuites;
		private CipherFeatures tls13NamedGroups;
		private ProtocolOptions tls13SignatureSchemes;
		private string[] applicationLayerProtocols;
		private bool inUse;

		public TlsParameters()
		{
			version = TlsVersion.TLS12 | TlsVersion.TLS13;
			entity = TlsConnectionEnd.Client;
			options = TlsOptions.None;
			certificateVerifier = Rebex.Net.CertificateVerifier.Default;
			certificateRequestHandler = NoCertificateRequestHandler.Instance;
			tls13CipherSuites = ReadOptions.All;
			tls13NamedGroups = CipherFeatures.AllFlags;
			tls13SignatureSchemes = ProtocolOptions.AllFlags;
			applicationLayerProtocols = new string[0];
		}

		/// <summary>
		/// Enabled protocol versions.
		/// </summary>
		public TlsVersion Version
		{
			get { return version; }
			set { version = value; }
		}

		/// <summary>
		/// The side of the connection.
		/// </summary>
		public TlsConnectionEnd Entity
		{
			get { return entity; }
			set { entity = value; }
		}

		public TlsOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// Server name sent in the server_name extension and checked against the server's
		/// certificate; when empty, the name the socket connects to is used.
		/// </summary>
		public string CommonName
		{
			get { return commonName; }
			set { commonName = value; }
		}

		/// <summary>
		/// The certificate chain of this side (a server's, or a client's when requested).
		/// </summary>
		public CertificateChain Certificate
		{
			get { return certificate; }
			set { certificate = value; }
		}

		/// <summary>
		/// The session to resume.
		/// </summary>
		public TlsSession Session
		{
			get { return session; }
			set { session = value; }
		}

		/// <summary>
		/// Decides whether the server's certificate chain is accepted.
		/// </summary>
		public ICertificateVerifier CertificateVerifier
		{
			get { return certificateVerifier; }
			set { certificateVerifier = value; }
		}

		/// <summary>
		/// Picks the client's certificate chain when the server asks for one.
		/// </summary>
		public ICertificateRequestHandler CertificateRequestHandler
		{
			get { return certificateRequestHandler; }
			set { certificateRequestHandler = value; }
		}

		internal ReadOptions Tls13CipherSuites
		{
			get { return tls13CipherSuites; }
			set { tls13CipherSuites = value; }
		}

		internal CipherFeatures Tls13NamedGroups
		{
			get { return tls13NamedGroups; }
			set { tls13NamedGroups = value; }
		}

		internal ProtocolOptions Tls13SignatureSchemes
		{
			get { return tls13SignatureSchemes; }
			set { tls13SignatureSchemes = value; }
		}

		/// <summary>
		/// True for the copy a socket works with; such parameters must not be changed.
		/// </summary>
		internal bool RawIOCompleted
		{
			get { return inUse; }
		}

		internal string[] GetApplicationLayerProtocols()
		{
			return (string[])applicationLayerProtocols.Clone();
		}

		/// <summary>
		/// Determines whether the key exchange group (named by its code) is usable with the protocol
		/// version: the NIST curves and curve25519 are, for TLS 1.2 and 1.3.
		/// </summary>
		internal bool IsSupported(ErrorReason namedCurve, TlsProtocol protocol)
		{
			if (protocol != TlsProtocol.TLS12 && protocol != TlsProtocol.TLS13)
				return false;

			switch ((NamedGroup)namedCurve)
			{
				case NamedGroup.Secp256r1:
				case NamedGroup.Secp384r1:
				case NamedGroup.Secp521r1:
				case NamedGroup.X25519:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Determines whether signatures of the algorithm on the curve (given by its OID) can be verified.
		/// </summary>
		internal bool IsCurveAvailable(AsymmetricKeyAlgorithmId algorithm, string curveOid)
		{
			switch (algorithm)
			{
				case AsymmetricKeyAlgorithmId.ECDsa:
					return ECNamedCurveTable.GetByOid(new DerObjectIdentifier(curveOid)) != null;
				case AsymmetricKeyAlgorithmId.EdDsa:
					return curveOid == Ed25519Oid;
				default:
					return false;
			}
		}

		/// <summary>
		/// Creates a copy that can be changed.
		/// </summary>
		public TlsParameters Clone()
		{
			TlsParameters clone = (TlsParameters)MemberwiseClone();
			clone.applicationLayerProtocols = (string[])applicationLayerProtocols.Clone();
			clone.inUse = false;
			return clone;
		}

		/// <summary>
		/// Creates the copy a socket works with.
		/// </summary>
		internal TlsParameters CloneInUse()
		{
			TlsParameters clone = Clone();
			clone.inUse = true;
			return clone;
		}

		/// <summary>
		/// Sends no client certificate.
		/// </summary>
		private sealed class NoCertificateRequestHandler : ICertificateRequestHandler
		{
			public static readonly NoCertificateRequestHandler Instance = new NoCertificateRequestHandler();

			public CertificateChain Request(TlsSocket socket, DistinguishedName[] issuers)
			{
				return null;
			}
		}
	}
}
