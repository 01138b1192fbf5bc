/*
 * Converts DSA private keys between PrivateKeyInfo and SSH fields. Decoding reads P, Q, G, Y, X in
 * that order. Encoding writes those five fields for the private part, plus an "ssh-dss" blob
 * holding only P, Q, G and Y.
 */
using System.Security.Cryptography;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

internal class DsaKeyCodec : IPrivateKeyProtector {
	public PrivateKeyInfo DecryptPrivateKey(ByteWriter reader, string keyName) {
		DSAParameters result = default(DSAParameters);
		result.P = reader.qmtr();
		result.Q = reader.qmtr();
		result.G = reader.qmtr();
		result.Y = reader.qmtr();
		result.X = reader.qmtr();
		return new PrivateKeyInfo(result);
	}

	public SshKeyPair EncryptPrivateKey(PrivateKeyInfo privateKey) {
		DSAParameters dSAParameters = privateKey.GetDSAParameters();
		ByteWriter obj = new ByteWriter();
		obj.gpka(dSAParameters.P);
		obj.gpka(dSAParameters.Q);
		obj.gpka(dSAParameters.G);
		obj.gpka(dSAParameters.Y);
		obj.gpka(dSAParameters.X);
		ByteWriter obj2 = new ByteWriter();
		obj2.gpjy("ssh-dss");
		obj2.gpka(dSAParameters.P);
		obj2.gpka(dSAParameters.Q);
		obj2.gpka(dSAParameters.G);
		obj2.gpka(dSAParameters.Y);
		// SshKeyPair receives the public blob first and the private fields second.
		return new SshKeyPair(obj2.gpiz(), obj.gpiz());
	}
}
