/*
 * Shared base for signature schemes: Sign and Verify call ThrowIfDisposed, then pass the hash to
 * the asymmetric base's SignHash or VerifySignature, leaving ValidateParameters to subclasses.
 */
using System.Security;
using System.Security.Cryptography;

[SecuritySafeCritical]
internal abstract class SignatureAlgorithmBase : AsymmetricAlgorithmBase, ISignatureScheme {
	protected SignatureAlgorithmBase(SshAlgorithm algorithm)
	: base(algorithm) {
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
