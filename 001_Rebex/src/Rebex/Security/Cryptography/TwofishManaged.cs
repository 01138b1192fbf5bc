/*
 * Provides the Twofish symmetric cipher on top of the Twofish base class. The constructor checks
 * FIPS mode, random keys and IVs are sized from the bit-size fields, and Mode and Padding accept
 * only the values the transform handles. CreateEncryptor and CreateDecryptor both pass the key and
 * IV through the same CryptoHelper.wqbg step. Each then builds a TwofishKeySchedule and a
 * TwofishCipherTransform, and the two differ only in the direction flag.
 */
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography {
	/// <summary>
	/// Twofish implementation.
	/// </summary>
	/// <include file="Doc/Include/TwofishManaged.xml" path="docs/item[@name='threadsafety']/*"/>
	public class TwofishManaged : Twofish {
		/// <summary>
		/// Initializes a new instance of the <see cref="TwofishManaged"/> class.
		/// </summary>
		public TwofishManaged()
			: this(false) {
		}

		/// <summary>
		/// Internal callers can pass true to construct the algorithm even when
		/// CryptoHelper.UseFipsAlgorithmsOnly is set; the public constructor always performs the
		/// check.
		/// </summary>
		internal TwofishManaged(bool skipFipsCheck) {
			if (!skipFipsCheck) {
				if (CryptoHelper.UseFipsAlgorithmsOnly)
					throw new CryptographicException("Algorithm not supported in FIPS-compliant mode.");
			}
		}

		/// <summary>
		/// Generates a random initialization vector (IV) to use for the algorithm.
		/// </summary>
		public override void GenerateIV() {
			// Block size is held in bits, so shifting right by 3 gives bytes; a 128-bit block
			// yields a 16-byte IV.
			IVValue = CryptoHelper.wqbf(BlockSizeValue >> 3);
		}

		/// <summary>
		/// Creates a symmetric Twofish decryptor object with the specified <see cref="P:Rebex.Security.Cryptography.Twofish.Key" /> property and initialization vector (IV).
		/// </summary>
		/// <param name="rgbKey">Twofish secret key for the symmetric algorithm.</param>
		/// <param name="rgbIV">Initialization vector (IV) for the symmetric algorithm.</param>
		/// <returns>
		/// A symmetric Twofish decryptor object.
		/// </returns>
		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
			// Key and IV are passed by ref, so this step can replace the arrays the caller
			// supplied before the key schedule is built from them.
			CryptoHelper.wqbg(ref rgbKey, ref rgbIV, KeySizeValue, BlockSizeValue, ModeValue, LegalKeySizesValue);
			// The final argument false selects decryption, and a new schedule is built from rgbKey
			// on every call.
			return new TwofishCipherTransform(new TwofishKeySchedule(rgbKey), rgbIV, ModeValue, PaddingValue, false);
		}

		/// <summary>
		/// Generates a random secret key to use for the algorithm.
		/// </summary>
		public override void GenerateKey() {
			// Uses the same bits-to-bytes conversion as GenerateIV, so a 256-bit KeySizeValue
			// produces a 32-byte key.
			KeyValue = CryptoHelper.wqbf(KeySizeValue >> 3);
		}

		/// <summary>
		/// Creates a symmetric Twofish encryptor object with the specified <see cref="P:Rebex.Security.Cryptography.Twofish.Key" /> property and initialization vector (IV).
		/// </summary>
		/// <param name="rgbKey">Twofish secret key for the symmetric algorithm.</param>
		/// <param name="rgbIV">Initialization vector (IV) for the symmetric algorithm.</param>
		/// <returns>
		/// A symmetric Twofish encryptor object.
		/// </returns>
		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
			CryptoHelper.wqbg(ref rgbKey, ref rgbIV, KeySizeValue, BlockSizeValue, ModeValue, LegalKeySizesValue);
			// Identical to CreateDecryptor except that true selects encryption.
			return new TwofishCipherTransform(new TwofishKeySchedule(rgbKey), rgbIV, ModeValue, PaddingValue, true);
		}

		/// <summary>
		/// Twofish Mode. Possible values are CBC and ECB.
		/// </summary>
		public override CipherMode Mode {
			get {
				return ModeValue;
			}
			set {
				// Only CBC and ECB are accepted; any other mode throws and ModeValue keeps its
				// previous value.
				switch (value) {
				case CipherMode.CBC:
				case CipherMode.ECB:
					ModeValue = value;
					break;
				default:
					throw new CryptographicException(string.Format("Mode {0} not supported.", value));
				}
			}
		}

		/// <summary>
		/// Twofish padding to be used.
		/// </summary>
		public override PaddingMode Padding {
			get {
				return PaddingValue;
			}
			set {
				// None, PKCS7 and Zeros are accepted; any other padding throws and PaddingValue
				// stays unchanged.
				switch (value) {
				case PaddingMode.None:
				case PaddingMode.PKCS7:
				case PaddingMode.Zeros:
					PaddingValue = value;
					break;
				default:
					throw new CryptographicException(string.Format("Padding mode {0} not supported.", value));
				}
			}
		}
	}
}
