/// <summary>
/// Expands a derivation's hash into key bytes of any requested length. For a given letter it first
/// hashes prefix, the letter's byte and suffix. While more bytes are needed, it truncates the
/// stream back to the prefix and rehashes prefix followed by every hash produced so far, appending
/// each new output. With a 20-byte hash and length 32, the first hash supplies 20 bytes and the
/// second supplies 12, while length zero returns an empty array.
/// </summary>
class KeyStream
{
    readonly HashDerivation derivation;
    readonly byte[] prefix;
    readonly byte[] suffix;

    public KeyStream(HashDerivation derivation, byte[] prefix, byte[] suffix)
    {
        this.derivation = derivation;
        this.prefix = prefix;
        this.suffix = suffix;
    }

    public byte[] GenerateKeyBytes(char letter, int length)
    {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        memoryStream.Write(this.prefix, 0, this.prefix.Length);
        memoryStream.WriteByte((byte)letter);
        memoryStream.Write(this.suffix, 0, this.suffix.Length);
        byte[] bytes = memoryStream.ToArray();
        byte[] hash = this.derivation.Derive(null, bytes);
        memoryStream.SetLength(this.prefix.Length);
        byte[] array = new byte[length];
        int j = 0;
        while (true)
        {
            int num = System.Math.Min(hash.Length, length - j);
            System.Array.Copy(hash, 0, array, j, num);
            j += num;
            if (j == length)
            {
                break;
            }
            memoryStream.Write(hash, 0, hash.Length);
            hash = this.derivation.Derive(null, memoryStream.ToArray());
        }
        return array;
    }
}
