/// <summary>
/// Derives hashes through the key-agreement deriver by asking for its HASH derivation. Its
/// secret-prepend is the caller's prepend followed by a length prefix, and the append goes through
/// unchanged. The prefix is empty until SetLengthPrefix runs, which builds four bytes with only the
/// last one set, plus extra zero bytes for a negative padding: (32, 0) gives 00 00 00 20, (33, 1)
/// also gives 00 00 00 20, and (32, -1) gives 00 00 00 21 00. The low byte is cast, so values above
/// 255 wrap. Release disposes both the deriver and the key algorithm.
/// </summary>
class KeyMaterialHash : HashDerivation
{
    readonly Rebex.Security.Cryptography.KeyMaterialDeriver deriver;
    readonly Rebex.Security.Cryptography.AsymmetricKeyAlgorithm keyAlgorithm;
    readonly Rebex.Security.Cryptography.HashingAlgorithmId hashAlgorithm;
    byte[] lengthPrefix;

    public KeyMaterialHash(Rebex.Security.Cryptography.KeyMaterialDeriver deriver, Rebex.Security.Cryptography.AsymmetricKeyAlgorithm keyAlgorithm, Rebex.Security.Cryptography.HashingAlgorithmId hashAlgorithm)
    {
        this.deriver = deriver;
        this.keyAlgorithm = keyAlgorithm;
        this.hashAlgorithm = hashAlgorithm;
        this.lengthPrefix = new byte[0];
    }

    public void SetLengthPrefix(int lowByte, int padding)
    {
        if (padding < 0)
        {
            padding = -padding;
            lowByte += padding;
        }
        else
        {
            lowByte -= padding;
            padding = 0;
        }
        this.lengthPrefix = new byte[4 + padding];
        this.lengthPrefix[3] = (byte)lowByte;
    }

    public override byte[] Derive(byte[] prepend, byte[] append)
    {
        byte[] secretPrepend;
        if (prepend == null)
        {
            secretPrepend = this.lengthPrefix;
        }
        else
        {
            secretPrepend = new byte[prepend.Length + this.lengthPrefix.Length];
            System.Array.Copy(prepend, secretPrepend, prepend.Length);
            this.lengthPrefix.CopyTo(secretPrepend, prepend.Length);
        }
        return this.deriver.DeriveKeyMaterial(new Rebex.Security.Cryptography.KeyDerivationParameters
        {
            KeyDerivationFunction = "HASH",
            HashAlgorithm = this.hashAlgorithm,
            SecretPrepend = secretPrepend,
            SecretAppend = append
        });
    }

    public override void Release()
    {
        this.deriver.Dispose();
        this.keyAlgorithm.Dispose();
    }
}
