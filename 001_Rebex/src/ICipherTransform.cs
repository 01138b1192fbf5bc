/// <summary>
/// Block cipher primitive that encrypts or decrypts one BlockSize block between buffer offsets.
/// </summary>
internal interface ICipherTransform {
    int BlockSize {
        get;
    }
    void EncryptBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
    void DecryptBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
}
