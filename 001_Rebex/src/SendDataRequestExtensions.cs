/// <summary>
/// Picks the protocol version used when serializing an outgoing record, based on the message's host
/// binding and the endpoint role.
/// </summary>
internal static class SendDataRequestExtensions
{
    public static ProtocolVersion DetermineSendResult(this InboundMessage sendDataRequest
         , HandshakeSettings2 channelSettings)
    {
        if (sendDataRequest is null)
        {
            throw new System.ArgumentNullException(nameof(sendDataRequest));
        }
        // Only a final host binding on a client endpoint yields Tls10. Any other combination falls
        // back to Tls12.
        if (sendDataRequest.HostBinding.IsFinal == false
            || channelSettings.EndPointRole != VerificationMode.Client)
        {
            return ProtocolVersion.Tls12;
        }
        
        return ProtocolVersion.Tls10;
    }
}
