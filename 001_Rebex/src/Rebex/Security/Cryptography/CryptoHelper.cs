/*
 * Cryptographically strong random values for the TLS handshake (client random, key shares): the
 * platform's generator, read through the shared SecureRandom cache.
 */
using System;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
	internal static class CryptoHelper
	{
		/// <summary>
		/// Creates the platform's cryptographically strong random number generator.
		/// </summary>
		public static RandomNumberGenerator CreateRandomNumberGenerator()
		{
			return RandomNumberGenerator.Create();
		}

		/// <summary>
		/// Gets count random bytes.
		/// </summary>
		public static byte[] GetRandomBytes(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			byte[] bytes = new byte[count];
			SecureRandom.FillRandom(bytes, 0, count);
			return bytes;
		}
	}
}
