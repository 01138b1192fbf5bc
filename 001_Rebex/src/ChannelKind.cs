/// <summary>
/// Open and create dispositions numbered 1 to 5, so default(ChannelKind), which is zero, matches no
/// member.
/// </summary>
internal enum ChannelKind : int {
    CreateNew = 1,
    Create = 2,
    Open = 3,
    OpenOrCreate = 4,
    Truncate = 5,
}
