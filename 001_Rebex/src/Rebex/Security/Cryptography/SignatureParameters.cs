/*
 * How a message is signed or verified: the hash, the signature encoding and the RSA padding.
 */
namespace Rebex.Security.Cryptography
{
	/// <summary>
	/// Signature parameters.
	/// </summary>
	public class SignatureParameters
	{
		private HashingAlgorithmId hashAlgorithm;
		private SignatureFormat format;
		private SignaturePaddingScheme paddingScheme;

		/// <summary>
		/// Initializes a new instance (SHA-256, PKCS encoding, default padding).
		/// </summary>
		public SignatureParameters()
		{
			hashAlgorithm = HashingAlgorithmId.SHA256;
		}

		/// <summary>
		/// Gets or sets the hash algorithm.
		/// </summary>
		public HashingAlgorithmId HashAlgorithm
		{
			get { return hashAlgorithm; }
			set { hashAlgorithm = value; }
		}

		/// <summary>
		/// Gets or sets the signature encoding.
		/// </summary>
		public SignatureFormat Format
		{
			get { return format; }
			set { format = value; }
		}

		/// <summary>
		/// Gets or sets the RSA padding scheme.
		/// </summary>
		public SignaturePaddingScheme PaddingScheme
		{
			get { return paddingScheme; }
			set { paddingScheme = value; }
		}
	}
}
