/// <summary>
/// Connection lifecycle: disconnected as the zero default, then connecting, then connected.
/// </summary>
internal enum ConnectionState {
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
}
