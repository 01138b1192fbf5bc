/// <summary>
/// Result codes: failure -1, success 1 and partial 2, so the zero default matches none of them.
/// </summary>
internal enum ResultCode : int {
    Failure = -1,
    Success = 1,
    Partial = 2,
}
