/// <summary>
/// Hashes the secret preceded by a four-byte length of it, optionally wrapped by prepend and append
/// bytes, using one hash transform created up front. Each Derive feeds prepend, length, secret and
/// append in that order, then takes the hash and resets the transform so the next call starts
/// clean. Because every call shares that one transform, calls must not overlap, and Release
/// disposes it, ending its use.
/// </summary>
class LengthPrefixedHash : HashDerivation
{
    readonly Rebex.Security.Cryptography.IHashTransform transform;
    readonly byte[] secret;
    readonly byte[] secretLength;

    public LengthPrefixedHash(Rebex.Security.Cryptography.HashingAlgorithmId algorithm, byte[] secret)
    {
        this.transform = new Rebex.Security.Cryptography.HashingAlgorithm(algorithm).CreateTransform();
        this.secret = secret;
        this.secretLength = System.BitConverter.GetBytes(secret.Length);
        if (!System.BitConverter.IsLittleEndian)
        {
            System.Array.Reverse(this.secretLength, 0, this.secretLength.Length);
        }
    }

    public override byte[] Derive(byte[] prepend, byte[] append)
    {
        if (prepend != null)
        {
            this.transform.Process(prepend, 0, prepend.Length);
        }
        this.transform.Process(this.secretLength, 0, this.secretLength.Length);
        this.transform.Process(this.secret, 0, this.secret.Length);
        if (append != null)
        {
            this.transform.Process(append, 0, append.Length);
        }
        byte[] num = this.transform.GetHash();
        this.transform.Reset();
        return num;
    }

    public override void Release()
    {
        this.transform.Dispose();
    }
}
