/*
 * Holds the fixed English texts used for SSH session, channel, authentication, key-exchange,
 * packet and compression errors, as public constants on a class that cannot be instantiated. Some
 * texts are composite format strings with {0}, {1} or {2} placeholders that a caller fills through
 * string.Format before raising an error; the rest are used as they stand. Because the members are
 * const, their values are copied into every caller at compile time, so a changed text takes effect
 * only in code rebuilt against this class.
 */
using System.Linq;

internal class SshErrorMessages
{
    /// <summary>
    /// The {0} placeholder takes whatever identifies the packet; string.Format throws a
    /// FormatException when no argument is given for a placeholder, which holds for every text here
    /// that has one.
    /// </summary>
    public const string UnexpectedPacket = "Unexpected packet {0}.";
    public const string UnsupportedPacket = "Unsupported packet {0}.";
    public const string WindowOverflow = "Window overflow.";
    /// <summary>
    /// Takes two arguments: {0} ends the first clause after the semicolon and {1} forms a second
    /// sentence, and the template already supplies both final periods.
    /// </summary>
    public const string ChannelOpenFailed = "Cannot open channel; {0}. {1}.";
    public const string SessionChannelOnly = "This method can only open session channels.";
    public const string ChannelClosed = "The channel has been closed.";
    public const string RequestFailed = "The request has failed.";
    /// <summary>
    /// {0} is the request name, printed inside single quotes.
    /// </summary>
    public const string NamedRequestFailed = "The '{0}' request has failed.";
    public const string ChannelNotConnected = "The channel is not connected.";
    public const string PortAlreadyForwarded = "The specified port is already forwarder.";
    public const string ForwardingHandleInvalid = "The specified forwarding handle is no longer valid.";
    public const string PortForwardingStartFailed = "Unable to start port forwarding.";
    public const string PortForwardingStopFailed = "Unable to stop port forwarding.";
    /// <summary>
    /// Texts without placeholders take no arguments and still pass through string.Format unchanged,
    /// because they contain no braces.
    /// </summary>
    public const string SessionParametersLocked = "Cannot change parameters that are being used for a session.";
    public const string ConnectionClosedByServer = "The connection was closed by the server.";
    public const string ConnectionAborted = "The connection was aborted.";
    public const string ConnectionLost = "The connection was lost.";
    public const string SshConnectionFailed = "The SSH connection failed.";
    public const string MissingReadState = "Missing read state.";
    public const string InvalidSessionState = "Cannot perform requested operation in current session state.";
    public const string PacketForUnknownChannel = "Packet for non-existent channel received.";
    public const string ProtocolNotImplemented = "Requested service is not implemented.";
    /// <summary>
    /// {0} names the message kind and is inserted before the word message.
    /// </summary>
    public const string UnexpectedMessage = "Unexpected {0} message received.";
    public const string DuplicateNewKeys = "Duplicate SSH_MSG_NEWKEYS received.";
    public const string SessionAlreadyConnected = "The session has already been connected.";
    public const string UnsupportedProtocolVersion = "Unsupported protocol version.";
    public const string WelcomeMessageTooLong = "Welcome message is too long.";
    /// <summary>
    /// {0} names the algorithm category, so for a category such as encryption the text reads 'no
    /// common encryption algorithm'.
    /// </summary>
    public const string NoCommonAlgorithmFormat = "The client and the server have no common {0} algorithm.";
    public const string NegotiationFailed = "Negotiation failed.";
    public const string BadCertificate = "The server key was rejected by the client.";
    public const string AuthSucceeded = "Already authenticated.";
    public const string AuthStarted = "Authentication is already in progress.";
    public const string PasswordExpired = "The user must change the password first.";
    /// <summary>
    /// {0} is the list of supported methods inserted as one quoted string, so several names must be
    /// joined into it before formatting.
    /// </summary>
    public const string AuthMethodNotSupportedFormat = "No suitable authentication method is supported. Supported methods: '{0}'.";
    public const string InteractiveAuthRejected = "Interactive authentication announced but rejected.";
    /// <summary>
    /// {0} holds the methods still required, again as one quoted string.
    /// </summary>
    public const string AuthPartialFormat = "Authentication was partially successful, but server requires additional authentication with: '{0}'.";
    /// <summary>
    /// {0} receives the prompt text and {1} the pass number.
    /// </summary>
    public const string AuthenticationPromptUnanswered = "Authentication prompt '{0}' (pass {1}) cannot be answered programmatically. Use AuthenticationRequest event instead.";
    public const string AuthCannotContinueInteractive = "Interactive authentication cannot continue due to missing request handler.";
    public const string AuthInteractiveCanceled = "Authentication canceled.";
    public const string AuthRejected = "Authentication attempt rejected by the server.";
    public const string AuthNoKeyPassword = "Either private key or password must be specified.";
    public const string FailedSendPacket = "Error while sending packet.";
    public const string FailedReceivePacket = "Error while receiving data.";
    public const string HostKeyAlgorithmMismatch = "Host key algorithm mismatch.";
    public const string BadServerSignature = "Server signature is not valid.";
    public const string MissingAlgorithm = "Missing algorithm.";
    public const string UnsupportedHostKeyAlgorithm = "Unsupported host key algorithm.";
    public const string UnsupportedHash = "Unsupported hash algorithm.";
    public const string InvalidBase64 = "Invalid Base-64 encoding.";
    public const string InvalidCredentials = "A supplied password or user name is incorrect.";
    public const string UserNameRejected = "A supplied user name not accepted by the server.";
    public const string CredentialsRejected = "Supplied credentials not accepted by the server.";
    public const string PublicKeyRejected = "A public key corresponding to the supplied private key was not accepted by the server or the user name is incorrect.";
    public const string CannotChangePassword = "The password was not changed because the new password was not acceptable.";
    public const string PasswordChangeUnsupported = "The password has not been changed. Either password changing was not supported, or the old password was bad.";
    public const string AuthAfterPasswordChange = "Password was changed but authentication was failed for another reason.";
    public const string UnsupportedMechanism = "Unsupported GSSAPI mechanism.";
    public const string HostnameRequired = "The target hostname needs to be specified.";
    public const string NoGssapiAlgorithm = "None of the specified GSSAPI algorithms is supported.";
    public const string GssapiAuthRefused = "GSSAPI authentication refused by the server.";
    public const string GssapiAuthFailed = "GSSAPI authentication failed.";
    public const string InvalidDecoderState = "Invalid decoder state.";
    /// <summary>
    /// Both this text and the next take the packet size in bytes as {0}; for example, 40000 yields
    /// 'too long - 40000 bytes.'
    /// </summary>
    public const string ReceivedPacketTooLong = "Received a packet that is too long - {0} bytes.";
    public const string TooBigPacketSend = "Attempt to send a packet that is too long - {0} bytes.";
    public const string InvalidPacketReceived = "Received invalid packet.";
    public const string InvalidDataPacketReceived = "Received invalid data packet.";
    public const string InvalidMac = "Message authentication code is invalid.";
    public const string ConnectTimeout = "The operation was not completed within the specified time limit.";
    /// <summary>
    /// The following texts name other protocols or server kinds, and none of them takes an
    /// argument.
    /// </summary>
    public const string NotSftpSsh = "Rebex SFTP/SSH does not support FTP or FTP/SSL protocol. Use Rebex FTP/SSL component instead.";
    public const string NotSmtp = "Rebex SFTP/SSH does not support SMTP protocol. Use Rebex Secure Mail component instead.";
    public const string NotSshServer = "The connection was closed by the server. Make sure you are connecting to an SSH or SFTP server.";
    public const string ConnectionWelcomeMsgTimeout = "Timeout exceeded while waiting for welcome message. Make sure you are connecting to an SSH or SFTP server.";
    public const string UnsupportedCompressionType = "Unsupported compression stream.";
    public const string CompressionFailed = "Error while compressing data.";
    public const string DecompressionError = "Error while decompressing data.";
    public const string DecriptionFailed = "Error while decrypting data.";
    public const string NotConnectedToServer = "Not connected to the server.";
    public const string TooWeakDhPrime = "Diffie-Hellman prime received from the server is considered weak.";
    public const string ServerKeyCheckError = "Error while checking server key.";
    /// <summary>
    /// Takes three arguments in order: {0} the party whose key was checked, {1} its key size in
    /// bits and {2} the required minimum; 'server', 1024 and 2048 give 'The server's RSA key (1024
    /// bits) is weaker than expected minimum (2048 bits).'
    /// </summary>
    public const string WeakRsaKeyFormat = "The {0}'s RSA key ({1} bits) is weaker than expected minimum ({2} bits).";
    public const string PrivateKeyNotSupported = "Private key is not supported by the server.";

    /// <summary>
    /// The private constructor keeps the class from being instantiated, so all members are reached
    /// through the type name.
    /// </summary>
    private SshErrorMessages()
    {
    }
}
