/// <summary>
/// Flag set in which ReadWrite (3) and Execute (5) both include the Read bit (1).
/// </summary>
[System.Flags]
internal enum CipherFlags : int {
    None = 0,
    Read = 1,
    ReadWrite = 3,
    Execute = 5,
}
