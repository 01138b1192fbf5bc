/*
 * Converts Ed25519 private keys between PrivateKeyInfo and SSH fields. The private part holds the
 * public key followed by privateKey.yrht(). The public blob is "ssh-ed25519" plus the public key.
 */
using System;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

internal class Ed25519KeyCodec : IPrivateKeyProtector {
	public const int PublicKeyLength = 32;

	public const int PrivateKeyLength = 64;

	public PrivateKeyInfo DecryptPrivateKey(ByteWriter reader, string keyName) {
		byte[] array = reader.qmtr();
		// A wrong length throws an ArgumentException with no message; the PrivateKeyInfo is built
		// from the 64-byte value alone.
		if (array.Length != PublicKeyLength) {
			throw new ArgumentException();
		}
		byte[] array2 = reader.qmtr();
		if (array2.Length != PrivateKeyLength) {
			throw new ArgumentException();
		}
		AlgorithmIdentifier privateKeyAlgorithm = new AlgorithmIdentifier((ObjectIdentifier)"1.3.101.112");
		return new PrivateKeyInfo(privateKeyAlgorithm, array2, AsymmetricKeyAlgorithmId.EdDsa);
	}

	public SshKeyPair EncryptPrivateKey(PrivateKeyInfo privateKey) {
		byte[] array = privateKey.GetPublicKey().ToBytes();
		ByteWriter obj = new ByteWriter();
		obj.gpjx(array);
		obj.gpjx(privateKey.yrht());
		ByteWriter obj2 = new ByteWriter();
		obj2.gpjy("ssh-ed25519");
		obj2.gpjx(array);
		return new SshKeyPair(obj2.gpiz(), obj.gpiz());
	}
}
