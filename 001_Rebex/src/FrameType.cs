/// <summary>
/// Frame type codes, of which only value 4, Handshake, has a descriptive name.
/// </summary>
internal enum FrameType : int {
    Frame0 = 0,
    Frame1 = 1,
    Frame3 = 3,
    Handshake = 4,
    Frame5 = 5,
    Frame6 = 6,
    Frame15 = 15,
}
