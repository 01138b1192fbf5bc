/// <summary>
/// Padding scheme: none as the zero default, zero bytes or PKCS#7.
/// </summary>
internal enum PadMode : int {
    None = 0,
    Zeros = 1,
    Pkcs7 = 2,
}
