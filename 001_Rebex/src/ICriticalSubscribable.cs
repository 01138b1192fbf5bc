/// <summary>
/// Subscribable source with an extra callback subscription method marked SecurityCritical.
/// </summary>
internal interface ICriticalSubscribable : ISubscribable {
    [System.Security.SecurityCritical]
    void SubscribeCritical(System.Action callback);
}
