/// <summary>
/// Builds the record checks for an incoming TLS record stream. CreateHandshakeValidator returns an
/// async callback that runs a deserialized record through three checks in a fixed order:
/// application data gating, then ChangeCipherSpec gating, then the handshake interleaving check.
/// Each check returns either the record or an UnexpectedMessage Tls13Error, and the record a check
/// passes becomes the next check's input. The only state the gating checks share is the
/// handshake-task factory, which each of them invokes to read whether the handshake task has
/// completed. The identity validator and the two EndpointRole predicates stand apart from that
/// chain.
/// </summary>
internal static class RecordValidator
{
    /// <summary>
    /// Each error below appends one of these texts after a method tag, giving for example
    /// "RecordValidatorNode/changeCipherSpecDataAllowed - ChangeCipherSpec record is not allowed."
    /// </summary>
    public const string ChangeCipherSpecNotAllowedMessage = "ChangeCipherSpec record is not allowed.";
    public const string FragmentedAlertNotAllowedMessage = "Fragmented Alert record is not allowed.";
    public const string InterleavedHandshakeNotAllowedMessage = "Handshake messages must not be interleaved with other record types.";
    public const string AppDataNotAllowedMessage = "Application data record is not allowed." +
        "Reason: Handshake is not completed or/and application data are not protected.";

    /// <summary>
    /// The factory is invoked again inside each gating check rather than once here, so a handshake
    /// that completes between records changes the outcome for the records that follow.
    /// </summary>
    public static System.Func<Tls13Result<DeserializeRecordResult>, DeserializeRecordResult, ISessionContext
        , System.Threading.Tasks.Task<ChannelResult<DeserializeRecordResult, Tls13Result<DeserializeRecordResult>>>> CreateHandshakeValidator(
            System.Func<System.Threading.Tasks.Task> handshakeTaskFunc)
    {
        if (handshakeTaskFunc == null)
        {
            throw new System.ArgumentNullException(nameof(handshakeTaskFunc));
        }
        // rc carries the deserialized record under test, and dataChunk is a second record that
        // only the interleaving stage reads.
        return (rc, dataChunk, sourceChunks) =>
        {
            var appDataResult = ObservableExtensions.SelectManyWithResult(
                rc,
                (DeserializeRecordResult dataChunk1) => PropagationOfTheAppDataAllowed(handshakeTaskFunc, dataChunk1),
                (DeserializeRecordResult dataChunk1, DeserializeRecordResult allowedResult) =>
                    new HandshakeResult<DeserializeRecordResult, DeserializeRecordResult>(dataChunk1, allowedResult));
            // The pair keeps the first stage's input alongside its result, but only
            // AppDataAllowedResult goes on to the ChangeCipherSpec check.
            var changeCipherSpecResult = ObservableExtensions.SelectManyWithResult(
                appDataResult,
                (HandshakeResult<DeserializeRecordResult, DeserializeRecordResult> handshakeResult) =>
                    ChangeCipherSpecDataAllowed(handshakeTaskFunc, handshakeResult.AppDataAllowedResult),
                (HandshakeResult<DeserializeRecordResult, DeserializeRecordResult> handshakeResult, DeserializeRecordResult allowedResult) =>
                    new ChangeCipherSpecPair<HandshakeResult<DeserializeRecordResult, DeserializeRecordResult>, DeserializeRecordResult>(handshakeResult, allowedResult));
            // The result selector drops the pair and keeps only the record returned by the
            // interleaving check, so the chain ends as a plain DeserializeRecordResult.
            var interleavingResult = ObservableExtensions.SelectManyWithResult(
                changeCipherSpecResult,
                (ChangeCipherSpecPair<HandshakeResult<DeserializeRecordResult, DeserializeRecordResult>, DeserializeRecordResult> pair) =>
                    IsNotHandshakeRecordInterleaved(pair.ChangeCipherSpecResult, dataChunk),
                (ChangeCipherSpecPair<HandshakeResult<DeserializeRecordResult, DeserializeRecordResult>, DeserializeRecordResult> pair, DeserializeRecordResult nextOutputResult) =>
                    nextOutputResult);
            // Every stage runs synchronously, so the callback hands back an already completed
            // task.
            return TaskExtensions2.FromResult(
                ResultBuilder.FromSingle<Tls13Result<DeserializeRecordResult>, DeserializeRecordResult>(rc.Value, interleavingResult));
        };
    }
    private static Tls13Result<DeserializeRecordResult> ChangeCipherSpecDataAllowed(System.Func<System.Threading.Tasks.Task> handshakeTaskFunc, DeserializeRecordResult dataChunk)
    {
        var handshakeTask = handshakeTaskFunc.Invoke();
        // A ChangeCipherSpec record is rejected when its fragmented-handshake flag is true or the
        // handshake task has already completed. It passes only while the flag is false and the
        // task is still running. Records of any other content type pass unchanged.
        if (dataChunk.ContentType == ContentType2.ChangeCipherSpec
            && (dataChunk.FragmentedHandshakeFlag.Value
                || handshakeTask.IsCompleted))
        {
            return Tls13Error.UnexpectedMessageWithMessage(
                $"RecordValidatorNode/changeCipherSpecDataAllowed" +
                $" - {ChangeCipherSpecNotAllowedMessage}");
        }
        return dataChunk;
    }

    public static System.Func<Tls13Result<DeserializeRecordResult>, System.Threading.Tasks.Task<Tls13Result<DeserializeRecordResult>>> GetIdentityValidator()
    {
        return identity;
        // Returns the incoming result, whether success or error, unchanged inside a completed
        // task.
        System.Threading.Tasks.Task<Tls13Result<DeserializeRecordResult>> identity(Tls13Result<DeserializeRecordResult> dataChunk)
            => TaskExtensions2.FromResult(dataChunk);
    }
    /// <summary>
    /// An error result never allows ChangeCipherSpec. A success result allows it only for the
    /// Failure or Pending record types.
    /// </summary>
    public static bool IsChangeCipherSpecAllowed(Tls13Result<DeserializeRecordResult> dataChunk, ISessionContext sourceChunks)
        => dataChunk.Match((Tls13Error errorValue) => false
            , (DeserializeRecordResult successValue) =>
                (successValue.RecordType == EndpointRole.Failure || successValue.RecordType == EndpointRole.Pending));
    /// <summary>
    /// An error result counts as present, so this returns true for errors as well as for a success
    /// whose record type is Success.
    /// </summary>
    public static bool IsHandshakeRecordPresent(Tls13Result<DeserializeRecordResult> dataChunk, ISessionContext sourceChunks)
        => dataChunk.Match((Tls13Error errorValue) => true
                , (DeserializeRecordResult successValue) => successValue.RecordType == EndpointRole.Success);
    private static Tls13Result<DeserializeRecordResult> IsNotHandshakeRecordInterleaved(DeserializeRecordResult dataChunk, DeserializeRecordResult dataChunk2)
    {
        // A null second record skips the check. Otherwise a known fragmented handshake record in
        // dataChunk2 makes any non-Handshake record in dataChunk an error.
        if (dataChunk2 != null
            && dataChunk2.IsKnownFragmentedHandshakeRecord
            && dataChunk.ContentType != ContentType2.Handshake)
        {
            return Tls13Error.UnexpectedMessageWithMessage(
                $"RecordValidatorNode/isNotHandshakeRecordInterleavedWithOtherProtocolRecord" +
                $" - {InterleavedHandshakeNotAllowedMessage}");
        }
        return dataChunk;
    }
    private static Tls13Result<DeserializeRecordResult> PropagationOfTheAppDataAllowed(System.Func<System.Threading.Tasks.Task> handshakeTaskFunc, DeserializeRecordResult dataChunk)
    {
        var handshakeTask = handshakeTaskFunc.Invoke();
        // Application data passes only when the handshake task is completed and the
        // fragmented-handshake flag is true. For example, a completed task with the flag false
        // still yields the error.
        if (dataChunk.ContentType == ContentType2.ApplicationData2
            && (handshakeTask.IsCompleted == false
                || dataChunk.FragmentedHandshakeFlag.Value == false))
        {
            return Tls13Error.UnexpectedMessageWithMessage(
                $"RecordValidatorNode/propagationOfTheAppDataAllowed " +
                $" - {AppDataNotAllowedMessage}");
        }
        return dataChunk;
    }
}
