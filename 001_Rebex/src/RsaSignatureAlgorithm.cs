/*
 * RSA signature scheme whose own logic only decides which format and hash combinations it accepts.
 */
using System.Security;
using System.Security.Cryptography;
using Rebex.Security.Certificates;

[SecuritySafeCritical]
internal class RsaSignatureAlgorithm : SignatureAlgorithmBase {
	public RsaSignatureAlgorithm(SshAlgorithm algorithm)
	: base(algorithm) {
	}
	public override bool ValidateParameters(SignVerifyParameters parameters) {
		switch (parameters.Format) {
		case ResultCode.Unspecified:
			switch (parameters.HashAlgorithm) {
			case SignatureHashAlgorithm.MD5:
			case SignatureHashAlgorithm.SHA1:
			case SignatureHashAlgorithm.MD4:
				// Older hashes pass only for keys up to 2048 bits, e.g. 2048 is accepted and 4096
				// rejected; SHA-2 hashes pass at any size, while MD5SHA1 and every other format
				// never pass.
				return KeySize <= 2048;
			case SignatureHashAlgorithm.MD5SHA1:
				break;
			case SignatureHashAlgorithm.SHA256:
			case SignatureHashAlgorithm.SHA384:
			case SignatureHashAlgorithm.SHA512:
				return true;
			}
			break;
		}
		return false;
	}
}
