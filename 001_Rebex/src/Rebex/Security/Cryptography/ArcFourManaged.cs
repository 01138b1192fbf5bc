/*
 * Runs the ArcFour stream cipher through a new transform for each call. Construction is refused
 * when the library is limited to certified algorithms, unless an internal caller opts out.
 */
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography {
	/// <summary>
	/// Provides a 100% managed implementation of the <see cref="ArcFour"/> algorithm.
	/// You can use this class to run the <see cref="ArcFour"/> algorithm on systems that do not have a compatible CSP.
	/// </summary>
	public class ArcFourManaged : ArcFour {
		/// <summary>
		/// Initializes a new instance of the <see cref="ArcFourManaged"/> class.
		/// </summary>
		public
			ArcFourManaged() : this( false ) {
		}

		internal
			ArcFourManaged(bool fipsEnabled) {
			// Only the public constructor's false combined with CryptoHelper.UseFipsAlgorithmsOnly
			// being true reaches the throw.
			if ( fipsEnabled || !CryptoHelper.UseFipsAlgorithmsOnly ) {
				return;
			}
			throw new CryptographicException( "Algorithm not supported in FIPS-compliant mode." );
		}

		/// <summary>
		/// Creates the decryptor.
		/// </summary>
		/// <param name="rgbKey">The KEY.</param>
		/// <param name="rgbIV">The initialization vector.</param>
		public override ICryptoTransform
			CreateDecryptor(
			byte[] rgbKey,
			byte[] rgbIV ) {
			// The IV is ignored, and the transform is keyed only by rgbKey.
			return new ArcFourTransform( rgbKey );
		}

		/// <summary>
		/// Creates the encryptor.
		/// </summary>
		/// <param name="rgbKey">The KEY.</param>
		/// <param name="rgbIV">The initialization vector.</param>
		public override ICryptoTransform
			CreateEncryptor(
			byte[] rgbKey,
			byte[] rgbIV ) {
			// ArcFour XORs a keystream in both directions, so the encryptor is the same transform
			// as the decryptor.
			return CreateDecryptor( rgbKey, rgbIV );
		}
	}
}
