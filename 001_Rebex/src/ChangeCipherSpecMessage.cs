/// <summary>
/// A record whose whole content is the single byte 1, sent with the ChangeCipherSpec content type.
/// </summary>
internal class ChangeCipherSpecMessage : Rebex.Net.Fragment
{
    public override int Length { get { return 1; } }
    public override void WriteTo(byte[] buffer, int offset) { buffer[offset] = 1; }
    public ChangeCipherSpecMessage() : base(Rebex.Net.TlsContentType.ChangeCipherSpec) { }
}
