/// <summary>
/// Extension classification: unknown as the zero default, otherwise primary or secondary.
/// </summary>
internal enum ExtensionKind : int {
    Unknown = 0,
    Primary = 1,
    Secondary = 2,
}
