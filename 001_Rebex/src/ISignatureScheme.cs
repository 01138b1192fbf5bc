/// <summary>
/// Signature scheme that validates parameters, signs data and verifies a signature against data.
/// </summary>
internal interface ISignatureScheme {
    bool ValidateParameters(SignVerifyParameters parameters);
    byte[] Sign(byte[] data, SignVerifyParameters parameters);
    bool Verify(byte[] data, byte[] signature, SignVerifyParameters parameters);
}
