internal class TlsConstants
{
    public const string NullText = "<Null>";

    public const string ProtocolName = "TLS 1.3";

    internal const string DisposedInstanceMessage = "TLS 1.3: Cannot access a disposed instance ({0}).";

    public const string UnexpectedErrorMessage = "TLS 1.3 - Unexpected error. See inner exception for details.";

    public const string RecordCounterOverflowMessage = "TLS 1.3 Record counter overflow.";

    public const byte HandshakeHeaderSize = 4;

    public const string ChannelClosedMessage = "Receive channel closed (read 0 bytes).";

    public const string InvalidObjectMessage = "TLS 1.3: Object is not valid ({0}).";

    public const int MaxPlaintextLength = 16384;

    /// <summary>
    ///     2^14 for plaintext + 256 for authenticated cipher encrypted overhead.
    /// </summary>
    public const int MaxCiphertextLength = 16640;

    public const int MaxPlaintextLengthExceeded = 16385;

    /// <summary>
    ///     The byte length of the "TLSPlaintext" header (type + version + length)
    /// </summary>
    public const int RecordHeaderLength = 5;

    /// <summary>
    ///     Value 0 is a reserved constant for "TLSPlaintext" message type.
    /// </summary>
    public const byte NoneCode = 0;

    public const string UndefinedValueMessage = "The value is not defined (0x{0:X}).";

    public const string UnexpectedAlertSizeMessage = "Unexpected alert size.";

    public const string InvalidExtensionDataMessage = "Invalid raw (byte[]) data for extension.";

    public const int NoIndex = -1;

    public const int MinimalRecordLength = 1 + 1 + 2 + 1;

    public static readonly byte[] EmptyBytes = new byte[0];
}
