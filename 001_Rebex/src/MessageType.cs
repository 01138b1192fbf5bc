/// <summary>
/// Message type codes: data 1, control 2, ping 4, pong 6 and close 7.
/// </summary>
internal enum MessageType : int {
    Data = 1,
    Control = 2,
    Ping = 4,
    Pong = 6,
    Close = 7,
}
