/// <summary>
/// Four processing phase values, numbered 0 through 3.
/// </summary>
internal enum ProcessingPhase : int {
    Phase0 = 0,
    Phase1 = 1,
    Phase2 = 2,
    Phase3 = 3,
}
