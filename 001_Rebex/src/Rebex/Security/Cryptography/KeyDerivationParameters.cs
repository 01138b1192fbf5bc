/*
 * Holds key derivation settings as plain mutable state. Three internal fields are read and written
 * directly by other code in the assembly, and five private fields are exposed through public
 * properties. No member validates, copies or combines values, so each getter returns exactly what
 * was last set. A fresh instance has null arrays and function name, an iteration count of zero and
 * the hash identifier at its type's default.
 */
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography {
	/// <summary>
	/// Provides encryption key derivation setup.
	/// </summary>
	public class KeyDerivationParameters
	{
		/// <summary>
		/// Internal fields have no property, so assembly code can set them directly, and nothing
		/// here checks them for null or length.
		/// </summary>
		internal byte[] keyData;
		internal byte[] saltData;
		/// <summary>
		/// Stays zero until assigned, and no lower bound is enforced here.
		/// </summary>
		internal int iterationCount;

		private string keyDerivationFunction;
		private HashingAlgorithmId hashAlgorithm;
		private byte[] hmacKey;
		private byte[] secretAppend;
		private byte[] secretPrepend;

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyDerivationParameters"/> class.
		/// </summary>
		public KeyDerivationParameters()
		{
		}

		#region Public properties

		/// <summary>
		/// Gets or sets the name of the key derivation function.
		/// </summary>
		/// <value>
		/// The name of the key derivation function.
		/// </value>
		public string KeyDerivationFunction
		{
			get { return keyDerivationFunction; }
			set { keyDerivationFunction = value; }
		}

		/// <summary>
		/// Gets or sets the hash algorithm identifier.
		/// </summary>
		/// <value>
		/// The hash algorithm identifier.
		/// </value>
		public HashingAlgorithmId HashAlgorithm
		{
			get { return hashAlgorithm; }
			set { hashAlgorithm = value; }
		}

		/// <summary>
		/// Gets or sets the HMAC key.
		/// </summary>
		/// <value>
		/// The HMAC key.
		/// </value>
		public byte[] HmacKey
		{
			// Stores the caller's array reference itself, so later changes to that array show
			// through this property; the same holds for SecretAppend and SecretPrepend.
			get { return hmacKey; }
			set { hmacKey = value; }
		}

		/// <summary>
		/// Gets or sets the secret append.
		/// </summary>
		/// <value>
		/// The secret append.
		/// </value>
		public byte[] SecretAppend
		{
			get { return secretAppend; }
			set { secretAppend = value; }
		}

		/// <summary>
		/// Gets or sets the secret prepend.
		/// </summary>
		/// <value>
		/// The secret prepend.
		/// </value>
		public byte[] SecretPrepend
		{
			get { return secretPrepend; }
			set { secretPrepend = value; }
		}

		#endregion
	}
}
