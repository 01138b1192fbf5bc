/*
 * Reads a signed public key and challenge (SPKAC) request from bytes and checks it. The outer
 * sequence fills three parts through the IAsn1Node members. After that, yueu decodes the inner
 * public key and challenge from the encoded part's dbnz bytes. Validate imports that inner key and
 * verifies the signature over those same bytes, using the hash from the algorithm identifier. Only
 * then does it compare the challenge.
 */
namespace Rebex.Security.Cryptography.Pkcs
{
	public class SignedPublicKeyAndChallenge : global::Rebex.Security.Cryptography.Asn1.IAsn1Node
	{
		private EncodedPublicKeyAndChallenge encodedPublicKeyAndChallenge;
		private AlgorithmIdentifier signatureAlgorithm;
		private SignatureValue signature;
		private PublicKeyAndChallenge publicKeyAndChallenge;
		/// <summary>
		/// Hands this node and the raw bytes to Asn1Codec.bhhd. The fields are assigned only inside
		/// the IAsn1Node members below, so they are set when the constructor returns.
		/// </summary>
		public SignedPublicKeyAndChallenge(byte[] request)
		{
			Asn1Codec.bhhd(this, request);
		}
		/// <summary>
		/// Returns false on a bad signature without looking at the challenge. The challenge is
		/// compared only after the signature passes.
		/// </summary>
		public bool Validate(string challenge)
		{
			using (AsymmetricKeyAlgorithm algorithm = new AsymmetricKeyAlgorithm())
			{
				algorithm.ImportKey(publicKeyAndChallenge.kjti);
				SignatureParameters parameters = new SignatureParameters();
				parameters.HashAlgorithm = signatureAlgorithm.vcpu(true);
				// These are the exact bytes yueu decoded into publicKeyAndChallenge, so the
				// checked key and challenge are the signed ones.
				byte[] signedData = encodedPublicKeyAndChallenge.dbnz;
				if (!algorithm.VerifyMessage(signedData, signature.eryj, parameters))
				{
					return false;
				}
			}
			return publicKeyAndChallenge.kjth == challenge;
		}
		public PublicKeyInfo PublicKey => publicKeyAndChallenge.kjti;
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.ComponentModel.Browsable(false)]
		[global::System.Obsolete("This property has been deprecated and will be removed. Use PublicKey property instead.", true)]
		public SubjectPublicKeyInfo PublicKeyInfo
		{
			get
			{
				throw new global::System.NotSupportedException("This property is no longer supported. Use PublicKey property instead.");
			}
		}
		void global::Rebex.Security.Cryptography.Asn1.IAsn1Node.yuer(global::Rebex.Security.Cryptography.Asn1.Asn1Type type, bool isConstructed, int index)
		{
			Asn1Codec.bhhg(Rebex.Security.Cryptography.Asn1.Asn1Type.Sequence, type, isConstructed);
		}
		global::Rebex.Security.Cryptography.Asn1.IAsn1Node global::Rebex.Security.Cryptography.Asn1.IAsn1Node.yues(global::Rebex.Security.Cryptography.Asn1.Asn1Type type, bool isConstructed, int index)
		{
			// Children are taken by position in the order encoded part, algorithm, signature. Any
			// further index gets null.
			switch (index)
			{
			case 0:
				encodedPublicKeyAndChallenge = new EncodedPublicKeyAndChallenge();
				return encodedPublicKeyAndChallenge;
			case 1:
				signatureAlgorithm = new AlgorithmIdentifier();
				return signatureAlgorithm;
			case 2:
				signature = new SignatureValue();
				return signature;
			default:
				return null;
			}
		}
		void global::Rebex.Security.Cryptography.Asn1.IAsn1Node.yuet(byte[] data, int offset, int count)
		{
		}
		void global::Rebex.Security.Cryptography.Asn1.IAsn1Node.yueu()
		{
			// A part missing from the input makes the constructor throw here, before the inner
			// structure is decoded.
			if ((object)encodedPublicKeyAndChallenge == null)
			{
				throw new global::System.Security.Cryptography.CryptographicException("Public key and challenge not found in SPKAC.");
			}
			if ((object)signatureAlgorithm == null)
			{
				throw new global::System.Security.Cryptography.CryptographicException("Signature algorithm not found in SPKAC.");
			}
			if ((object)signature == null)
			{
				throw new global::System.Security.Cryptography.CryptographicException("Signature not found in SPKAC.");
			}
			publicKeyAndChallenge = new PublicKeyAndChallenge();
			Asn1Codec.bhhd(publicKeyAndChallenge, encodedPublicKeyAndChallenge.dbnz);
		}
		/// <summary>
		/// Writes the three parts in the order they are read. The inner structure is not written
		/// separately, since its bytes are held by the encoded part.
		/// </summary>
		void global::Rebex.Security.Cryptography.Asn1.IAsn1Node.yuev(Asn1NodeWriter writer)
		{
			global::Rebex.Security.Cryptography.Asn1.IAsn1Node[] nodes = new global::Rebex.Security.Cryptography.Asn1.IAsn1Node[3];
			nodes[0] = encodedPublicKeyAndChallenge;
			nodes[1] = signatureAlgorithm;
			nodes[2] = signature;
			writer.nqws(nodes);
		}
	}
}
