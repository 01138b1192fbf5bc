/// <summary>
/// Describes an asymmetric key by algorithm name, algorithm ID and key size.
/// </summary>
internal interface IAsymmetricKey {
    string AlgorithmName {
        get;
    }
    Rebex.Security.Cryptography.AsymmetricKeyAlgorithmId AlgorithmId {
        get;
    }
    int KeySize {
        get;
    }

}
