/// <summary>
/// Option bits, where OptionDefault (111) sets 1, 2, 4, 8, 32 and 64 and leaves out 16.
/// </summary>
[System.Flags]
internal enum OptionFlags : int {
    Option1 = 1,
    Flags = 2,
    Option4 = 4,
    Option8 = 8,
    Option16 = 16,
    Option32 = 32,
    Option64 = 64,
    OptionDefault = 111,
}
