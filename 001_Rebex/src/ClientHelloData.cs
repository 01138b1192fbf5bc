/// <summary>
/// Holds a required raw byte segment and a secondary one, both set once in the constructor and
/// read-only afterwards because the setters are private.
/// </summary>
internal class ClientHelloData
{
    private ByteSegment<byte> rawData;

    private ByteSegment<byte> secondaryData;

    public ClientHelloData(ByteSegment<byte> clientHelloRawData, ByteSegment<byte> secondaryData)
    {
        // An empty raw segment is rejected as if it were null, while the secondary segment is not
        // checked and may be empty.
        if (clientHelloRawData.IsEmpty)
        {
            throw new System.ArgumentNullException("clientHelloRawData");
        }
        this.RawData = clientHelloRawData;
        this.SecondaryData = secondaryData;
    }
    public ByteSegment<byte> RawData
    {
        get
        {
            return this.rawData;
        }
        private set
        {
            this.rawData = value;
        }
    }
    public ByteSegment<byte> SecondaryData
    {
        get
        {
            return this.secondaryData;
        }
        private set
        {
            this.secondaryData = value;
        }
    }
}
