/// <summary>
/// Converts a Rebex select mode to the .NET SelectMode; every mode yields SelectRead.
/// </summary>
internal static class SocketSelectModeExtensions
{
    public static System.Net.Sockets.SelectMode ToSelectMode(this Rebex.Net.SocketSelectMode mode)
    {
        return System.Net.Sockets.SelectMode.SelectRead;
    }
}
