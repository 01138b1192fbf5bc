internal enum LogKind : int {
    Trace = 0,
    Debug = 1,
    Info = 2,
    Error = 3,
}
