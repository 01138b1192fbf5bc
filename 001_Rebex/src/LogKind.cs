/// <summary>
/// Log entry category: trace as the zero default, file, directory or error.
/// </summary>
internal enum LogKind : int {
    Trace = 0,
    File = 1,
    Directory = 2,
    Error = 3,
}
