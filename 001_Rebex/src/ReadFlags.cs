/// <summary>
/// Read size flags, where Large (3) equals Small (1) combined with Medium (2).
/// </summary>
[System.Flags]
internal enum ReadFlags : int {
    Small = 1,
    Medium = 2,
    Large = 3,
}
