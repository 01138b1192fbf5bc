/*
 * Wraps an asymmetric key for key agreement: CreateDeriver and Serialize call ThrowIfDisposed,
 * then derive key material against a peer's public key or export the key and tag-encode it.
 */
using System.Security;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

[SecuritySafeCritical]
internal class KeyDerivationAlgorithm : AsymmetricAlgorithmBase, IKeyDeriverFactory {
	public KeyDerivationAlgorithm(SshAlgorithm algorithm)
	: base(algorithm) {
	}
	/// <summary>
	/// Every signing parameter set is reported as unsupported.
	/// </summary>
	public override bool ValidateParameters(SignVerifyParameters parameters) {
		return false;
	}
	public virtual KeyMaterialDeriver CreateDeriver(PublicKeyInfo publicKey) {
		ThrowIfDisposed();
		return CreateKeyMaterialDeriver(publicKey);
	}
	public override byte[] Serialize() {
		ThrowIfDisposed();
		byte[] a = ExportKey();
		return AlgorithmTagMapper.Encode(a);
	}
}
