/// <summary>
/// Outcome of a data operation: pending as the zero default, done or failed.
/// </summary>
internal enum DataState : int {
    Pending = 0,
    Done = 1,
    Failed = 2,
}
