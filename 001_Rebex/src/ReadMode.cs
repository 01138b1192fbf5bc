/// <summary>
/// Read behavior: normal as the zero default, peek or skip.
/// </summary>
internal enum ReadMode : int {
    Normal = 0,
    Peek = 1,
    Skip = 2,
}
