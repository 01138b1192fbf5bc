/// <summary>
/// Include or exclude list semantics, where zero matches neither named value.
/// </summary>
internal enum ListMode : int {
    Include = 1,
    Exclude = 2,
}
