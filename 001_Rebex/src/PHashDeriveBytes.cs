/// <summary>
/// Produces an endless keyed byte stream by chaining HMACs over a fixed seed, as the TLS P_hash
/// function does. Bytes beyond a request stay buffered so consecutive GetBytes calls continue one
/// stream, and Reset restarts it from the seed.
/// </summary>
internal class PHashDeriveBytes : System.Security.Cryptography.DeriveBytes
{
    /// <summary>
    /// The chained value A(i): it equals the seed after Reset, and each loop pass replaces it with
    /// the HMAC of itself.
    /// </summary>
    private byte[] state;
    private byte[] seed;
    private Rebex.Security.Cryptography.IHashTransform hmac;
    private ByteStreamBuffer output;

    public PHashDeriveBytes(Rebex.Security.Cryptography.HashingAlgorithmId algorithmId, byte[] key, byte[] seed)
    {
        Rebex.Security.Cryptography.HashingAlgorithm hashingAlgorithm = new Rebex.Security.Cryptography.HashingAlgorithm(algorithmId);
        hashingAlgorithm.KeyMode = Rebex.Security.Cryptography.HashingAlgorithmKeyMode.HMAC;
        hashingAlgorithm.SetKey(key);
        this.hmac = hashingAlgorithm.CreateTransform();
        this.seed = seed;
        this.output = new ByteStreamBuffer();
        this.Reset();
    }

    public override void Reset()
    {
        this.output.Clear();
        this.state = this.seed;
    }

    public override byte[] GetBytes(int count)
    {
        // Each pass appends one hash-length block, HMAC(A(i) + seed). For example, with SHA256 a
        // 48-byte request runs two passes, returns 48 bytes and keeps 16.
        while (count > this.output.Length)
        {
            this.hmac.Process(this.state, 0, this.state.Length);
            this.state = this.hmac.GetHash();
            this.hmac.Reset();
            this.hmac.Process(this.state, 0, this.state.Length);
            this.hmac.Process(this.seed, 0, this.seed.Length);
            byte[] hash = this.hmac.GetHash();
            this.hmac.Reset();
            this.output.Write(hash, 0, hash.Length);
        }
        byte[] buffer = this.output.PeekRange(0, count);
        this.output.DiscardFront(count);
        return buffer;
    }

    public void Wipe()
    {
        // Releases the HMAC and drops the seed, so the object cannot produce bytes afterward.
        Rebex.Security.Cryptography.IHashTransform hmac = this.hmac;
        hmac.Dispose();
        this.state = null;
        this.seed = null;
    }
}
