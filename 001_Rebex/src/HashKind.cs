/// <summary>
/// Selects MD5, SHA-1 or SHA-256, with the values numbered from one.
/// </summary>
internal enum HashKind : int {
    Md5Kind = 1,
    Sha1Kind = 2,
    Sha256Kind = 3,
}
