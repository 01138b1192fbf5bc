/*
 * Watches the handshake for a server answer that negotiated TLS 1.2 and turns it into a failed
 * result carrying a DowngradeRequiredException. Each factory captures one HandshakeState that its
 * handler fills as messages pass. One handler inspects single messages; the other walks every
 * non-synthetic message in a state transition. Both send messages through ObserveMessage and call
 * CreateDowngradeResult when it reports the downgrade case. Otherwise the input passes through
 * unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

internal static class HandshakeMessageHandlers
{
    private sealed class FirstStepHandler
    {
        public HandshakeState handshakeState;

        public FirstStepHandler()
        {
        }

        public async Task<ChannelResult<Unit, Tls13Result<HandshakeMessage>>> HandleServerHelloAsync(Tls13Result<HandshakeMessage> message, Unit unit, ISessionContext session)
        {
            bool isHandled = await HandshakeMessageHandlers.ObserveMessage(message.Value, handshakeState).ConfigureAwait(false);
            if (!isHandled)
            {
                // Not the downgrade case, so the message is handed on untouched with an empty Unit
                // output.
                return ResultBuilder.FromSingle(Unit.Default, message);
            }

            return HandshakeMessageHandlers.CreateDowngradeResult<HandshakeMessage>(handshakeState, session);
        }
    }

    private sealed class SecondStepHandler
    {
        public HandshakeState handshakeState;

        public SecondStepHandler()
        {
        }

        public async Task<ChannelResult<Unit, Tls13Result<StateTransition>>> HandleCertificateAsync(Tls13Result<StateTransition> transition, Unit unit, ISessionContext session)
        {
            foreach (HandshakeStep step in transition.Value.HandshakeSteps)
            {
                HandshakeMessage message = step.HandshakeMessage;
                // Synthetic messages are skipped and never reach ObserveMessage or the state.
                if (message.IsSynthetic)
                {
                    continue;
                }

                bool isHandled = await HandshakeMessageHandlers.ObserveMessage(message, handshakeState).ConfigureAwait(false);
                // The first message that signals the downgrade ends the loop; later steps of the
                // same transition are not observed.
                if (isHandled)
                {
                    return HandshakeMessageHandlers.CreateDowngradeResult<StateTransition>(handshakeState, session);
                }
            }

            return ResultBuilder.FromSingle(Unit.Default, transition);
        }
    }

    public static Func<Tls13Result<HandshakeMessage>, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<HandshakeMessage>>>> CreateServerHelloHandler(HandshakeState state)
    {
        FirstStepHandler handler = new FirstStepHandler();
        handler.handshakeState = state ?? throw new ArgumentNullException("state");
        return handler.HandleServerHelloAsync;
    }

    public static Func<Tls13Result<StateTransition>, Unit, ISessionContext, Task<ChannelResult<Unit, Tls13Result<StateTransition>>>> CreateCertificateHandler(HandshakeState state)
    {
        SecondStepHandler handler = new SecondStepHandler();
        handler.handshakeState = state ?? throw new ArgumentNullException("state");
        return handler.HandleCertificateAsync;
    }

    private static Task<bool> ObserveMessage(HandshakeMessage message, HandshakeState state)
    {
        // A message of type 1 is stored in ServerHello only while that slot is still empty, and it
        // never takes the downgrade path.
        if ((byte)message.Header.MessageType == 1)
        {
            if (!state.ServerHello.HasValue)
            {
                state.ServerHello = message as ClientHelloMessage;
            }

            return TaskUtilities.gehy;
        }

        // Once a ServerHello has been recorded, or for any other message type, the state is left
        // as it is. The cast below relies on this type check.
        if (state.ServerCertificate.HasValue || message.Header.MessageType != ContentType.ServerHello)
        {
            return TaskUtilities.gehy;
        }

        ServerHelloMessage serverHello = message as ServerHelloMessage;
        state.ServerCertificate = serverHello;
        // Only a ServerHello that negotiated TLS 1.2 returns gehx; the handlers build a downgrade
        // result when the awaited value is true.
        if (serverHello.IsTls12Negotiated())
        {
            return TaskUtilities.gehx;
        }

        return TaskUtilities.gehy;
    }

    private static ChannelResult<Unit, Tls13Result<TValue>> CreateDowngradeResult<TValue>(HandshakeState state, ISessionContext session)
    {
        // Preconditions: session.Policy must be a SegmentBuffer holding at least one record, and
        // both state slots must already be set. An empty Segments sequence makes Last throw.
        SegmentBuffer buffer = session.Policy as SegmentBuffer;
        DeserializeRecordResult lastRecord = buffer.Segments.Last();
        // The last record's ContentBytes followed by its FragmentStart are joined and copied into
        // a new array handed to the exception.
        ByteSegment<byte> handshakeHash = ArrayHelper.Concat<byte>(lastRecord.ContentBytes, lastRecord.FragmentStart);
        byte[] fromHandshakeHash = handshakeHash.ToArray();
        ServerHelloMessage serverHello = state.ServerCertificate.Value;
        ByteSegment<byte> body = state.ServerHello.Value.Body;
        Exception downgrade = new DowngradeRequiredException(serverHello.LegacyVersion, body, (ByteSegment<byte>)fromHandshakeHash);
        Tls13Error error = new Tls13Error(Maybe<TlsAlert>.None, (Maybe<Exception>)downgrade, true);
        Tls13Result<TValue> result = ObservableExtensions.CastToDeferred<TValue>(error);
        // The ServerHelloMessage is disposed only after its LegacyVersion has been read into the
        // exception.
        serverHello.Dispose();
        return ResultBuilder.FromSingle(Unit.Default, result);
    }
}
