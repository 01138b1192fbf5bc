/// <summary>
/// Mutable bundle of a label with key, IV and tag arrays, all null in a default instance.
/// </summary>
internal struct KeyParts {
    public string Label;
    public byte[] Key;
    public byte[] Iv;
    public byte[] Tag;
}
