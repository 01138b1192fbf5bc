/// <summary>
/// Holds the result of one exchange between an initiator and a responder fixed at construction,
/// made of a completion flag and an object-array payload. SetPayload stores the packet's items and
/// marks completion in one locked step. MarkComplete marks completion with no payload, leaving
/// Payload null. Check IsComplete first, since that read takes the same lock that published the
/// payload.
/// </summary>
class KexResultHolder
{
    readonly object syncRoot = new object();
    readonly iatl initiator;
    readonly AuthStage responder;
    bool isComplete;
    object[] payload;


    public bool IsComplete
    {
        get
        {
            lock (this.syncRoot)
            {
                return this.isComplete;
            }
        }
    }


    public object[] Payload
    {
        get
        {
            return this.payload;
        }
    }


    public iatl Initiator
    {
        get
        {
            return this.initiator;
        }
    }

    public AuthStage Responder
    {
        get
        {
            return this.responder;
        }
    }


    public KexResultHolder(iatl initiator, AuthStage responder)
    {
        this.initiator = initiator;
        this.responder = responder;
    }

    public void SetPayload(ObjectArrayPacket packet)
    {
        lock (this.syncRoot)
        {
            this.payload = packet.Items;
            this.isComplete = true;
        }
    }

    public void MarkComplete()
    {
        lock (this.syncRoot)
        {
            this.isComplete = true;
        }
    }
}
