/*
 * Converts between RSAParameters, wrapped in PrivateKeyInfo or PublicKeyInfo, and the CNG
 * BCRYPT_RSAKEY_BLOB layout of six header integers followed by the raw number bytes. Encoding
 * validates the needed parameters, sizes the array from the header and field lengths, and writes
 * it with ByteWriter. Decoding checks the magic value first, then reads each field by the length
 * the header gives.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using Rebex.Security.Cryptography.Pkcs;

internal class RsaKeyBlobCodec : IKeyCodec, IPrivateKeyCodec, IPublicKeyCodec {
	const string InvalidParametersMessage = "Invalid rsa parameters.";
	const string ExpectedPrivateBlobMessage = "Expected (full) BCRYPT_RSAKEY_BLOB with private key.";
	const string ExpectedPublicBlobMessage = "Expected BCRYPT_RSAKEY_BLOB with public key.";
	/// <summary>
	/// Magic values that open each blob and tell public, private and full private blobs apart.
	/// </summary>
	const int RsaPublicMagic = 0x31415352;
	const int RsaPrivateMagic = 0x32415352;
	const int RsaFullPrivateMagic = 0x33415352;

	public PrivateKeyInfo DecodePrivateKey(byte[] keyBlob) {
		RSAParameters rsa = ReadKeyBlob(keyBlob, true);
		return new PrivateKeyInfo(rsa);
	}
	public byte[] EncodePrivateKey(PrivateKeyInfo privateKeyInfo) {
		if (privateKeyInfo == null)
			throw new ArgumentNullException("privateKeyInfo");
		RSAParameters rsa = privateKeyInfo.GetRSAParameters();
		return WriteKeyBlob(ref rsa, true);
	}
	public PublicKeyInfo DecodePublicKey(byte[] keyBlob) {
		RSAParameters rsa = ReadKeyBlob(keyBlob, false);
		return new PublicKeyInfo(rsa);
	}
	public byte[] EncodePublicKey(PublicKeyInfo publicKeyInfo) {
		if (publicKeyInfo == null)
			throw new ArgumentNullException("publicKeyInfo");
		RSAParameters rsa = publicKeyInfo.GetRSAParameters();
		return WriteKeyBlob(ref rsa, false);
	}
	byte[] WriteKeyBlob(ref RSAParameters parameters, bool includePrivate) {
		ValidatePublicParameters(ref parameters);
		if (includePrivate)
			ValidatePrivateParameters(ref parameters);
		// The header part is the marshalled size of BCRYPT_RSAKEY_BLOB, which the six WriteInt
		// calls below fill; a private blob adds only P and Q, e.g. a 2048-bit key with a 3-byte
		// exponent needs header + 3 + 256 + 128 + 128 bytes.
		int cbKeyBlob = Marshal.SizeOf(typeof(BCryptNative.BCRYPT_RSAKEY_BLOB)) + parameters.Exponent.Length + parameters.Modulus.Length;
		if (includePrivate)
			cbKeyBlob += parameters.P.Length + parameters.Q.Length;
		byte[] keyBlob = new byte[cbKeyBlob];
		ByteWriter w = new ByteWriter(keyBlob);
		int magic = includePrivate ? RsaPrivateMagic : RsaPublicMagic;
		w.WriteInt(magic);
		// Derived from the modulus byte count, e.g. 256 bytes give 2048, so leading zero bytes in
		// Modulus count too.
		int bitLength = parameters.Modulus.Length * 8;
		w.WriteInt(bitLength);
		w.WriteInt(parameters.Exponent.Length);
		w.WriteInt(parameters.Modulus.Length);
		// Public blobs record zero prime lengths.
		w.WriteInt(includePrivate ? parameters.P.Length : 0);
		w.WriteInt(includePrivate ? parameters.Q.Length : 0);
		w.WriteBytes(parameters.Exponent);
		w.WriteBytes(parameters.Modulus);
		if (includePrivate) {
			w.WriteBytes(parameters.P);
			w.WriteBytes(parameters.Q);
		}
		return keyBlob;
	}
	/// <summary>
	/// Null fields are rejected here, before their lengths are used to size the blob.
	/// </summary>
	static void ValidatePublicParameters(ref RSAParameters parameters) {
		if (parameters.Exponent == null || parameters.Modulus == null)
			throw new CryptographicException(InvalidParametersMessage);
	}
	static void ValidatePrivateParameters(ref RSAParameters parameters) {
		if (parameters.P == null || parameters.Q == null)
			throw new CryptographicException(InvalidParametersMessage);
	}
	RSAParameters ReadKeyBlob(byte[] keyBlob, bool isPrivate) {
		if (keyBlob == null)
			throw new ArgumentNullException("keyBlob");
		RSAParameters rsa = new RSAParameters();
		ByteWriter w = new ByteWriter(keyBlob);
		CheckMagic(w, isPrivate);
		// Bit length is skipped; the field sizes come from the byte counts alone.
		w.ReadInt(); // bitLength
		int cbPublicExp = w.ReadInt();
		int cbModulus = w.ReadInt();
		int cbPrime1 = w.ReadInt();
		int cbPrime2 = w.ReadInt();
		rsa.Exponent = w.ReadBytes(cbPublicExp);
		rsa.Modulus = w.ReadBytes(cbModulus);
		if (!isPrivate)
			return rsa;
		// Private reads follow the full private layout: P and Q, then DP sized like P, DQ sized
		// like Q, InverseQ sized like P, and D sized like the modulus.
		rsa.P = w.ReadBytes(cbPrime1);
		rsa.Q = w.ReadBytes(cbPrime2);
		rsa.DP = w.ReadBytes(cbPrime1);
		rsa.DQ = w.ReadBytes(cbPrime2);
		rsa.InverseQ = w.ReadBytes(cbPrime1);
		rsa.D = w.ReadBytes(cbModulus);
		return rsa;
	}
	void CheckMagic(ByteWriter reader, bool isPrivate) {
		int magic = reader.ReadInt();
		// Private reads accept only the full private magic and public reads only the public one,
		// so a blob of the other kind throws before any field is read.
		if (isPrivate && magic != RsaFullPrivateMagic)
			throw new CryptographicException(ExpectedPrivateBlobMessage);
		if (!isPrivate && magic != RsaPublicMagic)
			throw new CryptographicException(ExpectedPublicBlobMessage);
	}
}
