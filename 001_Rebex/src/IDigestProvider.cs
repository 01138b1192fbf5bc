/// <summary>
/// Computes a digest byte array from a whole input byte array.
/// </summary>
internal interface IDigestProvider {
    byte[] ComputeDigest(byte[] data);
}
