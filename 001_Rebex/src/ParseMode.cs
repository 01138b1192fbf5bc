/// <summary>
/// Strict or lenient parsing, where zero matches neither named value.
/// </summary>
internal enum ParseMode : int {
    Strict = 1,
    Lenient = 2,
}
