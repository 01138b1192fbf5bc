/*
 * Converts ECDSA private keys between PrivateKeyInfo and SSH fields, taking the curve OID from
 * keyName through AlgorithmIdentifiers. Encoding writes the key type name, the public key bytes
 * and a value from the decoded private key structure. It also builds a public blob that starts
 * with privateKey.fnvy.
 */
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

internal class EcdsaKeyCodec : IPrivateKeyProtector {
	public PrivateKeyInfo DecryptPrivateKey(ByteWriter reader, string keyName) {
		string text = reader.qmtt();
		byte[] c = reader.qmtr();
		byte[] d = reader.qmtr();
		string b = AlgorithmIdentifiers.kfye(keyName);
		// The cast uses ObjectIdentifier's implicit conversion, which throws ArgumentNullException
		// if kfye returned null.
		EcKeyEncoder obj = new EcKeyEncoder(d, c, (ObjectIdentifier)b);
		return new PrivateKeyInfo(obj, AsymmetricKeyAlgorithmId.ECDsa);
	}

	public SshKeyPair EncryptPrivateKey(PrivateKeyInfo privateKey) {
		byte[] array = privateKey.GetPublicKey().ToBytes();
		ByteWriter obj = new ByteWriter();
		string text = AlgorithmIdentifiers.kfyg(privateKey.KeyAlgorithm);
		obj.gpjy(text);
		obj.gpjx(array);
		byte[] array2 = privateKey.yrht();
		EcKeyEncoder obj2 = new EcKeyEncoder();
		Asn1Codec.bhhd(obj2, array2);
		obj.gpka(obj2.fama.sfvu);
		ByteWriter ewiu2 = new ByteWriter();
		ewiu2.gpjy(privateKey.fnvy);
		ewiu2.gpjy(text);
		ewiu2.gpjx(array);
		return new SshKeyPair(ewiu2.gpiz(), obj.gpiz());
	}
}
