/// <summary>
/// Log target with a level, accepting messages optionally paired with a slice of a byte buffer.
/// </summary>
internal interface ILogSink {
    Rebex.LogLevel Level {
        get;
    }
    void Write(Rebex.LogLevel level, string area, string message);
    void Write(Rebex.LogLevel level, string area, string message, byte[] buffer, int offset, int length);
}
