/// <summary>
/// Writes a renegotiation request as a four-byte header with no body; the byte-array constructor
/// ignores its input.
/// </summary>
internal class HelloRequestMessage2 : HandshakeMessage2 {
    public override int Length {
        get {
            return 4;
        }
    }
    public override void WriteTo(byte[] buffer, int offset) {
        base.WriteTo(buffer, offset);
    }
    public HelloRequestMessage2(byte[] data, int offset, int length) : base(MessageType2.hmar) {
    }
    public HelloRequestMessage2() : base(MessageType2.hmar) {
    }
}
