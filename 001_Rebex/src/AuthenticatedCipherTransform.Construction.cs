/*
 * The constructor of AuthenticatedCipherTransform: the engine and the tag length in bytes.
 */
internal partial class AuthenticatedCipherTransform
{
    public AuthenticatedCipherTransform(MultiplierBase engine, int tagLength) : base(engine)
    {
        if (tagLength < 1 || tagLength > 16)
            throw new System.ArgumentOutOfRangeException("tagLength");
        this.tagLength = tagLength;
        authTag = new byte[tagLength];
    }
}
