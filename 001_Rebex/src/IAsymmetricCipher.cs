/// <summary>
/// Asymmetric encryption and decryption, with a separate check of the key parameters.
/// </summary>
internal interface IAsymmetricCipher {
    bool ValidateKeyParameters(EncryptionParameters parameters);
    byte[] Encrypt(byte[] data, EncryptionParameters parameters);
    byte[] Decrypt(byte[] data, EncryptionParameters parameters);
}
