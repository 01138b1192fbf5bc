/*
 * A hash algorithm chosen by its identifier, plain or keyed (HMAC), over the platform's
 * implementations. SetKey takes effect with the next hash; in plain mode the key is not used.
 */
using System;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
	/// <summary>
	/// Computes hashes and HMACs.
	/// </summary>
	public class HashingAlgorithm : IDisposable
	{
		private readonly HashingAlgorithmId algorithm;
		private HashingAlgorithmKeyMode keyMode;
		private byte[] key;
		private HashAlgorithm hash;
		private bool disposed;

		/// <summary>
		/// Initializes a new instance for the specified algorithm.
		/// </summary>
		public HashingAlgorithm(HashingAlgorithmId algorithm)
		{
			algorithm &= ~HashingAlgorithmId.DisableDirectoryConfiguration;
			if (GetHashSize(algorithm) == null)
				throw new CryptographicException(string.Format("Unsupported hash algorithm ('{0}').", algorithm));
			this.algorithm = algorithm;
			this.keyMode = HashingAlgorithmKeyMode.None;
		}

		/// <summary>
		/// Gets the algorithm identifier.
		/// </summary>
		public HashingAlgorithmId Algorithm
		{
			get { return algorithm; }
		}

		/// <summary>
		/// Gets or sets the key mode.
		/// </summary>
		public HashingAlgorithmKeyMode KeyMode
		{
			get { return keyMode; }
			set
			{
				keyMode = value;
				ReleaseHash();
			}
		}

		/// <summary>
		/// Sets the key used in HMAC mode.
		/// </summary>
		public void SetKey(byte[] key)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			this.key = (byte[])key.Clone();
			ReleaseHash();
		}

		/// <summary>
		/// Computes the hash (or HMAC) of the data.
		/// </summary>
		public byte[] ComputeHash(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			return ComputeHash(data, 0, data.Length);
		}

		/// <summary>
		/// Computes the hash (or HMAC) of a part of the data.
		/// </summary>
		public byte[] ComputeHash(byte[] data, int offset, int count)
		{
			EnsureNotDisposed();
			return GetHash().ComputeHash(data, offset, count);
		}

		/// <summary>
		/// Computes the hash of the data with the specified algorithm.
		/// </summary>
		public static byte[] ComputeHash(HashingAlgorithmId algorithm, byte[] data)
		{
			using (HashingAlgorithm hash = new HashingAlgorithm(algorithm))
			{
				return hash.ComputeHash(data);
			}
		}

		/// <summary>
		/// Gets the hash size in bytes, or null for an unknown algorithm.
		/// </summary>
		public static int? GetHashSize(HashingAlgorithmId algorithm)
		{
			switch (algorithm)
			{
				case HashingAlgorithmId.MD4:
				case HashingAlgorithmId.MD5:
					return 16;
				case HashingAlgorithmId.SHA1:
					return 20;
				case HashingAlgorithmId.SHA224:
					return 28;
				case HashingAlgorithmId.SHA256:
					return 32;
				case HashingAlgorithmId.SHA384:
					return 48;
				case HashingAlgorithmId.SHA512:
					return 64;
				default:
					return null;
			}
		}

		/// <summary>
		/// Creates a running hash (or HMAC) transform with the current key mode and key.
		/// </summary>
		internal IHashTransform CreateTransform()
		{
			EnsureNotDisposed();
			if (algorithm == HashingAlgorithmId.MD4 && keyMode != HashingAlgorithmKeyMode.HMAC)
				return new Md4Transform();
			return new PlatformHashTransform(CreateHash());
		}

		/// <summary>
		/// Releases the resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;
			ReleaseHash();
			if (key != null)
				Array.Clear(key, 0, key.Length);
			disposed = true;
		}

		private HashAlgorithm GetHash()
		{
			if (hash == null)
				hash = CreateHash();
			return hash;
		}

		private HashAlgorithm CreateHash()
		{
			if (keyMode == HashingAlgorithmKeyMode.HMAC)
			{
				byte[] hmacKey = key ?? new byte[0];
				switch (algorithm)
				{
					case HashingAlgorithmId.MD5: return new HMACMD5(hmacKey);
					case HashingAlgorithmId.SHA1: return new HMACSHA1(hmacKey);
					case HashingAlgorithmId.SHA256: return new HMACSHA256(hmacKey);
					case HashingAlgorithmId.SHA384: return new HMACSHA384(hmacKey);
					case HashingAlgorithmId.SHA512: return new HMACSHA512(hmacKey);
				}
			}
			else
			{
				switch (algorithm)
				{
					case HashingAlgorithmId.MD5: return MD5.Create();
					case HashingAlgorithmId.SHA1: return SHA1.Create();
					case HashingAlgorithmId.SHA256: return SHA256.Create();
					case HashingAlgorithmId.SHA384: return SHA384.Create();
					case HashingAlgorithmId.SHA512: return SHA512.Create();
				}
			}
			throw new CryptographicException(string.Format("Hash algorithm '{0}' is not supported in mode '{1}'.", algorithm, keyMode));
		}

		private void ReleaseHash()
		{
			if (hash != null)
			{
				hash.Dispose();
				hash = null;
			}
		}

		private void EnsureNotDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		/// <summary>
		/// Running hash over a platform hash algorithm.
		/// </summary>
		private sealed class PlatformHashTransform : IHashTransform
		{
			private static readonly byte[] Empty = new byte[0];
			private readonly HashAlgorithm hash;

			public PlatformHashTransform(HashAlgorithm hash)
			{
				this.hash = hash;
			}

			public int HashSize
			{
				get { return hash.HashSize; }
			}

			public void Reset()
			{
				hash.Initialize();
			}

			public void Process(byte[] buffer, int offset, int count)
			{
				hash.TransformBlock(buffer, offset, count, null, 0);
			}

			public byte[] GetHash()
			{
				hash.TransformFinalBlock(Empty, 0, 0);
				byte[] result = hash.Hash;
				hash.Initialize();
				return result;
			}

			public void Dispose()
			{
				hash.Dispose();
			}
		}
	}
}
