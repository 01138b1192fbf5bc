/// <summary>
/// Object that can serialize itself into a raw byte array.
/// </summary>
internal interface IRawSigner {
    byte[] Serialize();
}
