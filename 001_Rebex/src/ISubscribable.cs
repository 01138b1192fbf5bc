/// <summary>
/// Source that accepts parameterless callbacks through Subscribe.
/// </summary>
internal interface ISubscribable {
    void Subscribe(System.Action callback);
}
