/// <summary>
/// Output format choice: the default (zero) or compact.
/// </summary>
internal enum OutputMode : int {
    Default = 0,
    Compact = 1,
}
