/*
 * The key-agreement side of the TLS 1.3 key share: generates a key pair for an elliptic curve
 * (secp256r1/384r1/521r1, curve25519) or imports a finite-field group and generates a key in it,
 * exports the public value in the TLS encoding, and derives key material from the peer's public
 * value. The shared secret Z is the x-coordinate at full field length for the NIST curves, 32
 * bytes for curve25519 and g^xy left-padded to the prime length for finite-field groups.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Utilities;
using NumericsBigInteger = System.Numerics.BigInteger;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;

namespace Rebex.Security.Cryptography
{
	/// <summary>
	/// An asymmetric key used for key agreement.
	/// </summary>
	public class AsymmetricKeyAlgorithm : IDisposable
	{
		private const string Curve25519Name = "curve25519";

		/// <summary>Bits of a finite-field private exponent.</summary>
		private const int DhExponentBits = 512;

		private AsymmetricKeyAlgorithmId algorithm;
		private bool hasKey;
		private bool publicOnly;
		private bool disposed;

		// elliptic curves
		private ECDomainParameters ecDomain;
		private ECPrivateKeyParameters ecPrivateKey;
		private ECPublicKeyParameters ecPublicKey;

		// curve25519
		private X25519PrivateKeyParameters x25519PrivateKey;
		private X25519PublicKeyParameters x25519PublicKey;

		// finite field
		private NumericsBigInteger dhPrime;
		private NumericsBigInteger dhPrivate;
		private NumericsBigInteger dhPublic;
		private int dhPrimeLength;

		/// <summary>
		/// Initializes a new instance with no key.
		/// </summary>
		public AsymmetricKeyAlgorithm()
		{
		}

		/// <summary>
		/// Gets the key algorithm.
		/// </summary>
		public AsymmetricKeyAlgorithmId Algorithm
		{
			get
			{
				EnsureKey();
				return algorithm;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the instance holds the public key only.
		/// </summary>
		public bool PublicOnly
		{
			get
			{
				EnsureKey();
				return publicOnly;
			}
		}

		/// <summary>
		/// Generates a new key pair on the named curve ("secp256r1", "secp384r1", "secp521r1" or
		/// "curve25519").
		/// </summary>
		public void GenerateKey(AsymmetricKeyAlgorithmId algorithm, string curve)
		{
			EnsureNotDisposed();
			if (algorithm != AsymmetricKeyAlgorithmId.ECDH)
				throw new CryptographicException(string.Format("Key generation is not supported for '{0}'.", algorithm));
			if (curve == null)
				throw new ArgumentNullException("curve");

			Org.BouncyCastle.Security.SecureRandom random = new Org.BouncyCastle.Security.SecureRandom();
			if (curve == Curve25519Name)
			{
				x25519PrivateKey = new X25519PrivateKeyParameters(random);
				x25519PublicKey = x25519PrivateKey.GeneratePublicKey();
			}
			else
			{
				X9ECParameters curveParameters = ECNamedCurveTable.GetByName(curve);
				if (curveParameters == null)
					throw new CryptographicException(string.Format("Unsupported curve ('{0}').", curve));
				ecDomain = new ECDomainParameters(curveParameters);
				ECKeyPairGenerator generator = new ECKeyPairGenerator();
				generator.Init(new ECKeyGenerationParameters(ecDomain, random));
				AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
				ecPrivateKey = (ECPrivateKeyParameters)pair.Private;
				ecPublicKey = (ECPublicKeyParameters)pair.Public;
			}
			this.algorithm = algorithm;
			publicOnly = false;
			hasKey = true;
		}

		/// <summary>
		/// Imports a finite-field group and generates a new key pair in it.
		/// </summary>
		public void ImportKey(DiffieHellmanParameters parameters)
		{
			EnsureNotDisposed();
			if (parameters.P == null || parameters.G == null)
				throw new ArgumentException("parameters");

			dhPrime = ToBigInteger(parameters.P);
			dhPrimeLength = parameters.P.Length;
			NumericsBigInteger generator = ToBigInteger(parameters.G);

			byte[] exponent = new byte[DhExponentBits / 8];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				do
				{
					random.GetBytes(exponent);
					dhPrivate = ToBigInteger(exponent);
				}
				while (dhPrivate < 2);
			}
			Array.Clear(exponent, 0, exponent.Length);
			dhPublic = NumericsBigInteger.ModPow(generator, dhPrivate, dhPrime);

			algorithm = AsymmetricKeyAlgorithmId.DiffieHellman;
			publicOnly = false;
			hasKey = true;
		}

		/// <summary>
		/// Exports the public value as a TLS key share carries it: the uncompressed point for the NIST
		/// curves, 32 bytes for curve25519, the public value left-padded to the prime length for
		/// finite-field groups.
		/// </summary>
		public byte[] ExportPublicKeyBytes()
		{
			EnsureKey();
			if (x25519PublicKey != null)
				return x25519PublicKey.GetEncoded();
			if (ecPublicKey != null)
				return ecPublicKey.Q.GetEncoded(false);
			return ToFixedLength(dhPublic, dhPrimeLength);
		}

		/// <summary>
		/// Gets a deriver of key material from the shared secret with the peer's public value.
		/// </summary>
		public KeyMaterialDeriver GetKeyMaterialDeriver(byte[] peerKey)
		{
			EnsureKey();
			if (peerKey == null)
				throw new ArgumentNullException("peerKey");
			if (publicOnly)
				throw new CryptographicException("The key has no private part.");
			return new SharedSecretDeriver(ComputeSharedSecret(peerKey));
		}

		/// <summary>
		/// Releases the keys.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;
			ecPrivateKey = null;
			ecPublicKey = null;
			x25519PrivateKey = null;
			x25519PublicKey = null;
			dhPrivate = NumericsBigInteger.Zero;
			hasKey = false;
			disposed = true;
		}

		private byte[] ComputeSharedSecret(byte[] peerKey)
		{
			if (x25519PrivateKey != null)
			{
				if (peerKey.Length != X25519PublicKeyParameters.KeySize)
					throw new CryptographicException("Invalid X25519 public key.");
				byte[] secret = new byte[X25519PrivateKeyParameters.SecretSize];
				try
				{
					x25519PrivateKey.GenerateSecret(new X25519PublicKeyParameters(peerKey, 0), secret, 0);
				}
				catch (InvalidOperationException ex)
				{
					throw new CryptographicException("Invalid X25519 public key.", ex);
				}
				return secret;
			}

			if (ecPrivateKey != null)
			{
				ECPoint point;
				try
				{
					point = ecDomain.Curve.DecodePoint(peerKey);
				}
				catch (ArgumentException ex)
				{
					throw new CryptographicException("Invalid EC public key.", ex);
				}
				ECDHBasicAgreement agreement = new ECDHBasicAgreement();
				agreement.Init(ecPrivateKey);
				Org.BouncyCastle.Math.BigInteger z;
				try
				{
					z = agreement.CalculateAgreement(new ECPublicKeyParameters(point, ecDomain));
				}
				catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
				{
					throw new CryptographicException("Invalid EC public key.", ex);
				}
				return BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), z);
			}

			NumericsBigInteger peer = ToBigInteger(peerKey);
			if (peer <= NumericsBigInteger.One || peer >= dhPrime - NumericsBigInteger.One)
				throw new CryptographicException("Invalid Diffie-Hellman public value.");
			return ToFixedLength(NumericsBigInteger.ModPow(peer, dhPrivate, dhPrime), dhPrimeLength);
		}

		private static NumericsBigInteger ToBigInteger(byte[] bigEndian)
		{
			byte[] littleEndian = new byte[bigEndian.Length + 1];
			for (int i = 0; i < bigEndian.Length; i++)
				littleEndian[i] = bigEndian[bigEndian.Length - 1 - i];
			return new NumericsBigInteger(littleEndian);
		}

		private static byte[] ToFixedLength(NumericsBigInteger value, int length)
		{
			byte[] littleEndian = value.ToByteArray();
			byte[] result = new byte[length];
			for (int i = 0; i < littleEndian.Length && i < length; i++)
				result[length - 1 - i] = littleEndian[i];
			return result;
		}

		private void EnsureNotDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		private void EnsureKey()
		{
			EnsureNotDisposed();
			if (!hasKey)
				throw new CryptographicException("No key has been generated or imported.");
		}

		/// <summary>
		/// Derives key material from a computed shared secret Z: "HMAC" gives HMAC(HmacKey,
		/// prepend | Z | append), "HASH" gives Hash(prepend | Z | append).
		/// </summary>
		private sealed class SharedSecretDeriver : KeyMaterialDeriver
		{
			private byte[] secret;

			public SharedSecretDeriver(byte[] secret)
			{
				this.secret = secret;
			}

			public override byte[] DeriveKeyMaterial(KeyDerivationParameters parameters)
			{
				if (parameters == null)
					throw new ArgumentNullException("parameters");
				if (secret == null)
					throw new ObjectDisposedException(GetType().Name);

				byte[] prepend = parameters.SecretPrepend ?? new byte[0];
				byte[] append = parameters.SecretAppend ?? new byte[0];
				byte[] data = new byte[prepend.Length + secret.Length + append.Length];
				Buffer.BlockCopy(prepend, 0, data, 0, prepend.Length);
				Buffer.BlockCopy(secret, 0, data, prepend.Length, secret.Length);
				Buffer.BlockCopy(append, 0, data, prepend.Length + secret.Length, append.Length);

				try
				{
					using (HashingAlgorithm hash = new HashingAlgorithm(parameters.HashAlgorithm))
					{
						switch (parameters.KeyDerivationFunction)
						{
							case "HMAC":
								hash.KeyMode = HashingAlgorithmKeyMode.HMAC;
								hash.SetKey(parameters.HmacKey ?? new byte[0]);
								return hash.ComputeHash(data);
							case "HASH":
								return hash.ComputeHash(data);
							default:
								throw new CryptographicException(string.Format("Unsupported key derivation function ('{0}').", parameters.KeyDerivationFunction));
						}
					}
				}
				finally
				{
					Array.Clear(data, 0, data.Length);
				}
			}

			internal override void Dispose(bool disposing)
			{
				if (secret != null)
				{
					Array.Clear(secret, 0, secret.Length);
					secret = null;
				}
			}
		}
	}
}
