/// <summary>
/// Rectangle given by its left, top, right and bottom integer edges.
/// </summary>
internal struct ScreenBounds {
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
