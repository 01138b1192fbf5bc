/// <summary>
/// Authentication progress, from unauthenticated through authenticating to authenticated.
/// </summary>
internal enum AuthState : int {
    Unauthenticated = 0,
    Authenticating = 1,
    Authenticated = 2,
}
