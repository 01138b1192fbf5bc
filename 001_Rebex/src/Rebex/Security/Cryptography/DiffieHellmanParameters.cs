/*
 * The public parameters of a finite-field Diffie-Hellman group: the prime P and the generator G,
 * both big-endian unsigned.
 */
namespace Rebex.Security.Cryptography
{
	/// <summary>
	/// Diffie-Hellman group parameters.
	/// </summary>
	public struct DiffieHellmanParameters
	{
		/// <summary>The prime, big-endian.</summary>
		public byte[] P;

		/// <summary>The generator, big-endian.</summary>
		public byte[] G;
	}
}
