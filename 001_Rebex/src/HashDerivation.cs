/// <summary>
/// Hashes inputs around a shared secret; CreateKeyStream wraps it to expand keys.
/// </summary>
abstract class HashDerivation
{
    public abstract byte[] Derive(byte[] prepend, byte[] append);
    public abstract void Release();

    public KeyStream CreateKeyStream(byte[] prefix, byte[] suffix)
    {
        return new KeyStream(this, prefix, suffix);
    }
}
