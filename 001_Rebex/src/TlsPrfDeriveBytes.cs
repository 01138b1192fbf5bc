/// <summary>
/// Implements the TLS pseudo-random function over a secret, an ASCII label and a seed. For MD5SHA1
/// it splits the secret into two halves, runs a PHashDeriveBytes stream on each and XORs the
/// outputs. For SHA256, SHA384 or SHA512 it runs one stream over the whole secret. The streams
/// buffer leftovers, so successive GetBytes calls continue the output and Reset rewinds it.
/// </summary>
internal class TlsPrfDeriveBytes : System.Security.Cryptography.DeriveBytes
{
    private const Rebex.Security.Cryptography.HashingAlgorithmId PrfMd5AlgorithmId = (Rebex.Security.Cryptography.HashingAlgorithmId)65543;

    private Rebex.Security.Certificates.SignatureHashAlgorithm algorithm;
    private PHashDeriveBytes prf;
    private PHashDeriveBytes md5Prf;
    private PHashDeriveBytes sha1Prf;

    public override void Reset()
    {
        switch (this.algorithm)
        {
            // Both halves rewind together so their outputs stay aligned for the XOR.
            case Rebex.Security.Certificates.SignatureHashAlgorithm.MD5SHA1:
                this.md5Prf.Reset();
                this.sha1Prf.Reset();
                break;
            default:
                if (this.prf == null)
                    break;
                this.prf.Reset();
                break;
        }
    }

    public override byte[] GetBytes(int cb)
    {
        switch (this.algorithm)
        {
            case Rebex.Security.Certificates.SignatureHashAlgorithm.MD5SHA1:
                // Both streams advance by cb bytes, so across calls the XOR keeps pairing byte n
                // of one stream with byte n of the other.
                byte[] bytes1 = this.md5Prf.GetBytes(cb);
                byte[] bytes2 = this.sha1Prf.GetBytes(cb);
                byte[] numArray = new byte[cb];
                for (int index = 0; index < cb; ++index)
                    numArray[index] = (byte)(bytes1[index] ^ bytes2[index]);
                return numArray;
            default:
                return this.prf.GetBytes(cb);
        }
    }

    public TlsPrfDeriveBytes(Rebex.Security.Certificates.SignatureHashAlgorithm hashAlgorithm, byte[] secret, string label, byte[] seed)
    {
        this.algorithm = hashAlgorithm;
        byte[] bytes = Rebex.EncodingTools.ASCII.GetBytes(label);
        // Every stream hashes the label bytes followed by the seed; with "master secret" that puts
        // 13 bytes before the seed.
        byte[] numArray1 = new byte[bytes.Length + seed.Length];
        System.Array.Copy(bytes, 0, numArray1, 0, bytes.Length);
        System.Array.Copy(seed, 0, numArray1, bytes.Length, seed.Length);
        if (this.algorithm == Rebex.Security.Certificates.SignatureHashAlgorithm.MD5SHA1)
        {
            // Each half takes ceil(n/2) bytes from its end of the secret, so an odd-length secret
            // shares its middle byte. For example, 47 bytes give halves 0..23 and 23..46, while 48
            // bytes give 0..23 and 24..47.
            int length = (secret.Length + 1) / 2;
            byte[] numArray2 = new byte[length];
            byte[] numArray3 = new byte[length];
            System.Array.Copy(secret, 0, numArray2, 0, length);
            System.Array.Copy(secret, secret.Length - length, numArray3, 0, length);
            this.md5Prf = new PHashDeriveBytes(PrfMd5AlgorithmId, numArray2, numArray1);
            this.sha1Prf = new PHashDeriveBytes(Rebex.Security.Cryptography.HashingAlgorithmId.SHA1, numArray3, numArray1);
        }
        else
        {
            Rebex.Security.Cryptography.HashingAlgorithmId id;
            switch (hashAlgorithm)
            {
                case Rebex.Security.Certificates.SignatureHashAlgorithm.SHA256:
                    id = Rebex.Security.Cryptography.HashingAlgorithmId.SHA256;
                    break;
                case Rebex.Security.Certificates.SignatureHashAlgorithm.SHA384:
                    id = Rebex.Security.Cryptography.HashingAlgorithmId.SHA384;
                    break;
                case Rebex.Security.Certificates.SignatureHashAlgorithm.SHA512:
                    id = Rebex.Security.Cryptography.HashingAlgorithmId.SHA512;
                    break;
                default:
                    // Any other hash is rejected with an InternalError alert at construction.
                    throw new Rebex.Net.TlsException(AlertDescription.InternalError, "Unsupported algorithm.");
            }
            this.prf = new PHashDeriveBytes(id, secret, numArray1);
        }
    }

    public void NoOp() { }
}
