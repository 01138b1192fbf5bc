/// <summary>
/// Signature padding mode: plain as the zero default, PKCS#1 or PSS.
/// </summary>
internal enum SignatureMode : int {
    Plain = 0,
    Pkcs1 = 1,
    Pss = 2,
}
