/// <summary>
/// Holds the content type, protocol version and 16-bit length that describe one fragment. The
/// constructor sets all three values, and the private setters mean no other code can change them
/// afterward. The class is only a carrier for these values and does no checking or derivation of
/// them.
/// </summary>
internal class FragmentInfo
{
    private ContentType2 category;
    private ProtocolVersion variant;
    private ushort size;
    public FragmentInfo(ContentType2 category, ProtocolVersion variant, ushort size)
    {
        this.Category = category;
        this.Variant = variant;
        this.Size = size;
    }
    public ContentType2 Category
    {
        get
        {
            return this.category;
        }
        private set
        {
            this.category = value;
        }
    }
    public ProtocolVersion Variant
    {
        get
        {
            return this.variant;
        }
        private set
        {
            this.variant = value;
        }
    }
    public ushort Size
    {
        get
        {
            return this.size;
        }
        private set
        {
            this.size = value;
        }
    }
}
