/*
 * An X.509 certificate: the platform certificate for raw data, names, dates and the private key,
 * and a parsed copy for the public key of any algorithm (RSA, ECDSA, Ed25519, DSA), with which
 * VerifyMessage checks RSA PKCS #1, RSA-PSS (salt = hash length), DER-encoded ECDSA and Ed25519
 * signatures.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Rebex.Security.Cryptography;

namespace Rebex.Security.Certificates
{
	/// <summary>
	/// An X.509 certificate.
	/// </summary>
	public class Certificate
	{
		private readonly X509Certificate2 certificate;
		private X509Certificate parsed;

		/// <summary>
		/// Initializes a new instance from DER-encoded certificate data.
		/// </summary>
		public Certificate(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			try
			{
				certificate = new X509Certificate2(data);
			}
			catch (CryptographicException ex)
			{
				throw new CertificateException("Invalid certificate data.", ex);
			}
		}

		/// <summary>
		/// Initializes a new instance over a platform certificate (with its private key, if any).
		/// </summary>
		public Certificate(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");
			this.certificate = certificate;
		}

		/// <summary>
		/// Gets the platform certificate.
		/// </summary>
		internal X509Certificate2 PlatformCertificate
		{
			get { return certificate; }
		}

		/// <summary>
		/// Gets the subject name.
		/// </summary>
		public DistinguishedName Subject
		{
			get { return new DistinguishedName(certificate.SubjectName); }
		}

		/// <summary>
		/// Gets the issuer name.
		/// </summary>
		public DistinguishedName Issuer
		{
			get { return new DistinguishedName(certificate.IssuerName); }
		}

		/// <summary>
		/// Gets the serial number, big-endian.
		/// </summary>
		public byte[] GetSerialNumber()
		{
			byte[] serial = certificate.GetSerialNumber();
			Array.Reverse(serial);
			return serial;
		}

		/// <summary>
		/// Gets the start of the validity period.
		/// </summary>
		public DateTime GetEffectiveDate()
		{
			return certificate.NotBefore;
		}

		/// <summary>
		/// Gets the end of the validity period.
		/// </summary>
		public DateTime GetExpirationDate()
		{
			return certificate.NotAfter;
		}

		/// <summary>
		/// Gets the DER-encoded certificate.
		/// </summary>
		public byte[] GetRawCertData()
		{
			return certificate.GetRawCertData();
		}

		/// <summary>
		/// Gets the subject name as text.
		/// </summary>
		public string GetSubjectName()
		{
			return certificate.Subject;
		}

		/// <summary>
		/// Gets the issuer name as text.
		/// </summary>
		public string GetIssuerName()
		{
			return certificate.Issuer;
		}

		/// <summary>
		/// Determines whether the certificate has an associated private key.
		/// </summary>
		public bool HasPrivateKey()
		{
			return certificate.HasPrivateKey;
		}

		/// <summary>
		/// Gets the public key algorithm.
		/// </summary>
		public KeyAlgorithm KeyAlgorithm
		{
			get
			{
				AsymmetricKeyParameter key = GetPublicKeyParameter();
				if (key is RsaKeyParameters)
					return KeyAlgorithm.RSA;
				if (key is ECPublicKeyParameters)
					return KeyAlgorithm.ECDsa;
				if (key is Ed25519PublicKeyParameters)
					return KeyAlgorithm.ED25519;
				if (key is DsaPublicKeyParameters)
					return KeyAlgorithm.DSA;
				return KeyAlgorithm.Unsupported;
			}
		}

		/// <summary>
		/// Gets the DER-encoded SubjectPublicKeyInfo.
		/// </summary>
		public byte[] GetPublicKey()
		{
			return Parsed.CertificateStructure.SubjectPublicKeyInfo.GetDerEncoded();
		}

		/// <summary>
		/// Gets the DNS names of the subject alternative name extension.
		/// </summary>
		internal string[] GetDnsNames()
		{
			var names = Parsed.GetSubjectAlternativeNames();
			if (names == null)
				return new string[0];
			var result = new System.Collections.Generic.List<string>();
			foreach (var name in names)
			{
				// [0] is the GeneralName tag, 2 is dNSName
				if (name.Count >= 2 && Convert.ToInt32(name[0]) == 2)
					result.Add(Convert.ToString(name[1]));
			}
			return result.ToArray();
		}

		/// <summary>
		/// Gets the common name of the subject, or null.
		/// </summary>
		internal string GetCommonName()
		{
			string name = certificate.GetNameInfo(X509NameType.SimpleName, false);
			return string.IsNullOrEmpty(name) ? null : name;
		}

		/// <summary>
		/// Gets the key usage bits, or null when the extension is absent.
		/// </summary>
		internal bool[] GetKeyUsage()
		{
			return Parsed.GetKeyUsage();
		}

		/// <summary>
		/// Gets the extended key usage OIDs, or null when the extension is absent.
		/// </summary>
		internal string[] GetExtendedKeyUsage()
		{
			var usages = Parsed.GetExtendedKeyUsage();
			if (usages == null)
				return null;
			string[] result = new string[usages.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = usages[i].Id;
			return result;
		}

		/// <summary>
		/// Verifies a signature of a message with the certificate's public key.
		/// </summary>
		public bool VerifyMessage(byte[] message, byte[] signature, SignatureParameters parameters)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			if (signature == null)
				throw new ArgumentNullException("signature");
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			AsymmetricKeyParameter key = GetPublicKeyParameter();
			if (key is RsaKeyParameters && parameters.PaddingScheme != SignaturePaddingScheme.Pss)
			{
				// RSA PKCS #1 v1.5 through the platform
				RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(DotNetUtilities.ToRSA((RsaKeyParameters)key));
				deformatter.SetHashAlgorithm(parameters.HashAlgorithm.ToString());
				return deformatter.VerifySignature(HashingAlgorithm.ComputeHash(parameters.HashAlgorithm, message), signature);
			}
			ISigner signer = CreateSigner(key, parameters);
			signer.Init(false, key);
			signer.BlockUpdate(message, 0, message.Length);
			try
			{
				return signer.VerifySignature(signature);
			}
			catch (Exception ex) when (ex is InvalidCipherTextException || ex is DataLengthException || ex is ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Signs a message with the certificate's private key (RSA).
		/// </summary>
		public byte[] SignMessage(byte[] message, SignatureParameters parameters)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (!certificate.HasPrivateKey)
				throw new CertificateException("The certificate has no associated private key.");

			RSA rsa = certificate.PrivateKey as RSA;
			if (rsa == null)
				throw new CertificateException("Only RSA private keys are supported for signing.");
			if (parameters.PaddingScheme != SignaturePaddingScheme.Pss)
			{
				// RSA PKCS #1 v1.5 through the platform
				RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(rsa);
				formatter.SetHashAlgorithm(parameters.HashAlgorithm.ToString());
				return formatter.CreateSignature(HashingAlgorithm.ComputeHash(parameters.HashAlgorithm, message));
			}
			AsymmetricKeyParameter key = DotNetUtilities.GetRsaKeyPair(rsa).Private;
			ISigner signer = CreateSigner(key, parameters);
			signer.Init(true, key);
			signer.BlockUpdate(message, 0, message.Length);
			return signer.GenerateSignature();
		}

		/// <summary>
		/// Returns the subject name.
		/// </summary>
		public override string ToString()
		{
			return certificate.Subject;
		}

		private X509Certificate Parsed
		{
			get
			{
				if (parsed == null)
					parsed = new X509CertificateParser().ReadCertificate(certificate.GetRawCertData());
				return parsed;
			}
		}

		private AsymmetricKeyParameter GetPublicKeyParameter()
		{
			try
			{
				return Parsed.GetPublicKey();
			}
			catch (Exception ex) when (!(ex is CertificateException))
			{
				throw new CertificateException("Unsupported public key.", ex);
			}
		}

		private static ISigner CreateSigner(AsymmetricKeyParameter key, SignatureParameters parameters)
		{
			if (key is Ed25519PublicKeyParameters || key is Ed25519PrivateKeyParameters)
				return new Ed25519Signer();

			IDigest digest = CreateDigest(parameters.HashAlgorithm);
			if (key is RsaKeyParameters)
			{
				return new PssSigner(new RsaBlindedEngine(), digest, digest.GetDigestSize());
			}
			if (key is ECPublicKeyParameters)
				return parameters.Format == SignatureFormat.Raw ? new DsaDigestSigner(new ECDsaSigner(), digest, PlainDsaEncoding.Instance) : new DsaDigestSigner(new ECDsaSigner(), digest);
			if (key is DsaPublicKeyParameters)
				return new DsaDigestSigner(new DsaSigner(), digest);
			throw new CertificateException("Unsupported public key algorithm.");
		}

		private static IDigest CreateDigest(HashingAlgorithmId algorithm)
		{
			switch (algorithm)
			{
				case HashingAlgorithmId.MD5: return new MD5Digest();
				case HashingAlgorithmId.SHA1: return new Sha1Digest();
				case HashingAlgorithmId.SHA224: return new Sha224Digest();
				case HashingAlgorithmId.SHA256: return new Sha256Digest();
				case HashingAlgorithmId.SHA384: return new Sha384Digest();
				case HashingAlgorithmId.SHA512: return new Sha512Digest();
				default: throw new CertificateException(string.Format("Unsupported hash algorithm ('{0}').", algorithm));
			}
		}
	}
}
