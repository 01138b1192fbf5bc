/*
 * Acts as a signature scheme over an asymmetric key: signing, verifying, serializing and parameter
 * checks call ThrowIfDisposed first, then the shared asymmetric base.
 */
using System.Security;
using System.Security.Cryptography;
using Rebex.Security.Certificates;

[SecuritySafeCritical]
internal class DsaSignatureAlgorithm : AsymmetricAlgorithmBase, ISignatureScheme {
	public DsaSignatureAlgorithm(SshAlgorithm algorithm)
	: base(algorithm) {
	}
	public override byte[] Serialize() {
		ThrowIfDisposed();
		byte[] a = ExportKey();
		return AlgorithmTagMapper.Encode(a);
	}
	public override bool ValidateParameters(SignVerifyParameters parameters) {
		ThrowIfDisposed();
		// Only a Format of ResultCode.Failure can pass, and then with any hash except MD5SHA1;
		// every other format returns false.
		if (parameters.Format == ResultCode.Failure)
			return parameters.HashAlgorithm != SignatureHashAlgorithm.MD5SHA1;
		return false;
	}
	public virtual byte[] Sign(byte[] hash, SignVerifyParameters parameters) {
		ThrowIfDisposed();
		return SignHash(hash, parameters);
	}
	public virtual bool Verify(byte[] hash, byte[] signature, SignVerifyParameters parameters) {
		ThrowIfDisposed();
		return VerifySignature(hash, signature, parameters);
	}
}
