/// <summary>
/// Stream lifecycle: closed as the zero default, open or closing.
/// </summary>
internal enum StreamState : int {
    Closed = 0,
    Open = 1,
    Closing = 2,
}
