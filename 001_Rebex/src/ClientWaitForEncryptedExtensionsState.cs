/*
 * Handles the encrypted-extensions handshake message on the client side of a TLS 1.3 handshake and
 * chooses the state that follows it. BuildResult chains its steps through ObservableExtensions: it
 * processes the message, attaches the most recent ClientHello and ServerHello already recorded,
 * checks the message's extensions against the ClientHello's, validates any early_data extension
 * against the ServerHello, and finally asks the state factory for the next state. The constructor
 * fixes Profile3 for this state.
 */
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

#region ClientWaitForEncryptedExtensionsState class

internal class ClientWaitForEncryptedExtensionsState : HandshakeConnectionStateBase
{
    #region Private fields

    /// <summary>
    /// Both constants are appended to a method-tagged prefix to form the illegal-parameter error
    /// text in CheckPskEarlyData.
    /// </summary>
    private const string EarlyDataForbiddenMessage =
        "ServerHello PresharedKeyExtension.SelectedIdentity is not 0," +
        "but server sends early_data extension.";

    private const string CannotAcceptEarlyDataMessage =
        "Server sends EarlyDataIndication extension, but ServerHello" +
        " does not contain PresharedKeyExtension.";

    #endregion

    #region ClientWaitForEncryptedExtensionsState

    public ClientWaitForEncryptedExtensionsState(
        ISessionTable context,
        HandshakeConnectionStateBase basedOn,
        CipherSuite cipherSuite)
        : base(context, cipherSuite, basedOn, CertificateProfile.Profile3)
    {
    }

    #endregion

    #region BuildResult

    /// <summary>
    /// The nested pair types only carry earlier values forward so that later steps can reach them;
    /// for example, pair.Context.Context.ServerHello walks back through PskEarlyDataResultPair and
    /// ExtensionsResultPair to the ServerHello.
    /// </summary>
    protected override Tls13Result<StateTransition> BuildResult(EncryptedExtensionsMessage message)
    {
        var withServerHello = ObservableExtensions.Select(
            ObservableExtensions.Select(
                ProcessHandshakeMessage(message),
                unit => new ClientHelloPair<Unit, ClientHelloMessage>(
                    unit, GetMessagesOfType<ClientHelloMessage>().Last())),
            pair => new ServerHelloPair<ClientHelloPair<Unit, ClientHelloMessage>, ServerHelloMessage>(
                pair, GetMessagesOfType<ServerHelloMessage>().Last()));

        var withExtensionsResult = ObservableExtensions.SelectManyWithResult(
            withServerHello,
            pair => CheckMessageExtensions(pair.Context.ClientHello.Extensions, message.Extensions),
            (pair, unit) => new ExtensionsResultPair<ServerHelloPair<ClientHelloPair<Unit, ClientHelloMessage>, ServerHelloMessage>, Unit>(
                pair, unit));

        var withNewState = ObservableExtensions.Select(
            ObservableExtensions.SelectManyWithResult(
                withExtensionsResult,
                pair => CheckPskEarlyData(message, pair.Context.ServerHello),
                (pair, unit) => new PskEarlyDataResultPair<ExtensionsResultPair<ServerHelloPair<ClientHelloPair<Unit, ClientHelloMessage>, ServerHelloMessage>, Unit>, Unit>(
                    pair, unit)),
            pair => new NewStatePair<PskEarlyDataResultPair<ExtensionsResultPair<ServerHelloPair<ClientHelloPair<Unit, ClientHelloMessage>, ServerHelloMessage>, Unit>, Unit>, IMessageTree>(
                pair, UltimateNextState(pair.Context.Context.ServerHello)));

        return ObservableExtensions.Select(
            withNewState,
            pair => new StateTransition(pair.NewState));
    }

    /// <summary>
    /// With no early_data extension this always succeeds. Otherwise the ServerHello must have
    /// IsHelloFlagged set and carry a PreSharedKey extension whose SelectedIndex is 0; for example,
    /// SelectedIndex 1 yields illegal_parameter with EarlyDataForbiddenMessage.
    /// </summary>
    private static Tls13Result<Unit> CheckPskEarlyData(EncryptedExtensionsMessage extensions, ServerHelloMessage earlyDataAllow)
    {
        if (!extensions.HasExtension(ExtensionType.EarlyData))
            return Unit.Default;

        if (!earlyDataAllow.IsHelloFlagged)
            return Tls13Error.IllegalParameterWithMessage(
                "ClientWaitForEncryptedExtensionsState/checkPskEarlyData - " +
                CannotAcceptEarlyDataMessage);

        // Single throws unless exactly one PreSharedKey extension is present.
        var presharedKey = earlyDataAllow.GetExtensions(ExtensionType.PreSharedKey)
            .Single().As<PreSharedKeyExtension2>();

        if (presharedKey.SelectedIndex != 0)
            return Tls13Error.IllegalParameterWithMessage(
                "ClientWaitForEncryptedExtensionsState/checkPskEarlyData - " +
                EarlyDataForbiddenMessage);

        return Unit.Default;
    }

    /// <summary>
    /// Attaches this state's session with Profile4 when the ServerHello has IsHelloFlagged set, and
    /// with Profile5 otherwise.
    /// </summary>
    private IMessageTree UltimateNextState(ServerHelloMessage serverHello)
    {
        return this.StateFactory
            .AttachSession(this, IsEarlyDataAccepted(serverHello) ? CertificateProfile.Profile4 : CertificateProfile.Profile5);
    }

    private static bool IsEarlyDataAccepted(ServerHelloMessage serverHello)
    {
        return serverHello.IsHelloFlagged;
    }

    #endregion
}

#endregion
