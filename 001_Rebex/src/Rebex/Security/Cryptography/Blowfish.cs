/*
 * Sets default sizes of a 256-bit key and a 64-bit block for every Blowfish subclass, and offers a
 * factory that always returns BlowfishManaged.
 */
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography {
	/// <summary>
	/// Serves as the abstract base class for which all implementations of the <see cref="Blowfish"/> algorithm must derive.
	/// </summary>
	public abstract class Blowfish : SymmetricAlgorithm
	{
		/// <summary>
		/// Serves as a base class for all implementations of the <see cref="Blowfish"/> algorithm.
		/// </summary>
		protected
			Blowfish() {
			KeySizeValue = 256;
			BlockSizeValue = 64;
			// SymmetricAlgorithm checks later KeySize and BlockSize assignments against these
			// tables.
			LegalKeySizesValue = BlowfishSizeTables.CreateLegalKeySizes();
			LegalBlockSizesValue = BlowfishSizeTables.CreateLegalBlockSizes();
		}

		/// <summary>
		/// Creates the algorithms implementation.
		/// </summary>
		public static
			Blowfish
			Create() {
			return new BlowfishManaged();
		}
	}
}
