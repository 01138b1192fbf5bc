/// <summary>
/// Computes or verifies a hash of data with a chosen hashing algorithm identifier.
/// </summary>
internal interface IHashProvider {
    byte[] ComputeHash(byte[] data, Rebex.Security.Cryptography.HashingAlgorithmId algorithm);
    bool VerifyHash(byte[] data, Rebex.Security.Cryptography.HashingAlgorithmId algorithm, byte[] hash);
}
