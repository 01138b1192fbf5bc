/// <summary>
/// Generates the SSL 3.0 key stream from a secret and a seed, 16 bytes per round. Extra bytes are
/// buffered so successive GetBytes calls continue the stream until Reset restarts it at round one.
/// </summary>
internal class Ssl3DeriveBytes : System.Security.Cryptography.DeriveBytes
{
    private byte[] seed;
    private byte[] secret;
    private Rebex.Security.Cryptography.IHashTransform md5;
    private Rebex.Security.Cryptography.IHashTransform sha1;
    private int round;
    private byte[] labelBytes;
    private ByteStreamBuffer output;

    public Ssl3DeriveBytes(byte[] secret, byte[] seed)
    {
        this.output = new ByteStreamBuffer();
        this.secret = secret;
        this.seed = seed;
        this.md5 = new Rebex.Security.Cryptography.HashingAlgorithm(Rebex.Security.Cryptography.HashingAlgorithmId.MD5).CreateTransform();
        this.sha1 = new Rebex.Security.Cryptography.HashingAlgorithm(Rebex.Security.Cryptography.HashingAlgorithmId.SHA1).CreateTransform();
        // Holds the round label; its 26 bytes cap the stream at 26 rounds, or 416 bytes, between
        // Resets.
        this.labelBytes = new byte[26];
        this.Reset();
    }

    public override void Reset()
    {
        this.output.Clear();
        this.round = 1;
    }

    public override byte[] GetBytes(int count)
    {
        byte[] buffer;
        // Round n hashes n copies of byte 64+n, then the secret and the seed, with SHA-1, and
        // appends the MD5 of the secret followed by that digest. For example, 48 bytes take rounds
        // 1 to 3, with labels of one, two and three bytes.
        for (; count > this.output.Length; this.output.Write(this.md5.GetHash(), 0, 16))
        {
            for (int index = 0; index < this.round; ++index)
                this.labelBytes[index] = (byte)(64 + this.round);
            this.sha1.Reset();
            this.sha1.Process(this.labelBytes, 0, this.round);
            this.sha1.Process(this.secret, 0, this.secret.Length);
            this.sha1.Process(this.seed, 0, this.seed.Length);
            this.md5.Reset();
            this.md5.Process(this.secret, 0, this.secret.Length);
            this.md5.Process(this.sha1.GetHash(), 0, 20);
            ++this.round;
        }
        buffer = this.output.PeekRange(0, count);
        this.output.DiscardFront(count);
        return buffer;
    }

    public void Touch() { }
}
