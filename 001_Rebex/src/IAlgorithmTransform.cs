/// <summary>
/// Byte-array transform that also exposes the algorithm identifier it applies.
/// </summary>
internal interface IAlgorithmTransform {
    Rebex.Security.Cryptography.Pkcs.AlgorithmIdentifier Algorithm {
        get;
    }
    byte[] Transform(byte[] data);
}
