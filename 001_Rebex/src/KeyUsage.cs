/// <summary>
/// Key purpose: signing as the zero default, encryption or key agreement.
/// </summary>
internal enum KeyUsage : int {
    Signing = 0,
    Encryption = 1,
    KeyAgreement = 2,
}
