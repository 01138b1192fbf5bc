/// <summary>
/// Two-state switch in which Off is the zero default.
/// </summary>
internal enum ToggleState : int {
    Off = 0,
    On = 1,
}
