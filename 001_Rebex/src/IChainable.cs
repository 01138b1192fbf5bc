/// <summary>
/// Element that can be reset and linked to a following IChainable.
/// </summary>
internal interface IChainable {
    void Reset();
    void Chain(IChainable next);
}
