/// <summary>
/// Holds a server's reply to a client offer and writes it in wire form: the version, a 32-byte
/// random, the session id, one chosen cipher suite id and one compression method, then an optional
/// extension block. Length and WriteTo must agree so the buffer can be sized first. GetVerifyData
/// returns renegotiation extension data under the same flag the client offer reads.
/// </summary>
internal class SessionTicket : HelloMessage {
    private int version;
    private byte[] random;
    private byte[] sessionId;
    private int cipherSuiteId;
    private byte compressionMethod;
    private Rebex.Net.TlsCipher cipher;
    private System.Nullable<ErrorReason> negotiatedVersion;
    public override int Length {
        get {
            // 42 is the four-byte header, two version bytes, 32 random bytes, one session id
            // length byte, two suite bytes and one compression byte.
            int length = 42 + sessionId.Length;
            if (maox != null) {
                length = length + maox.Length + 2;
            }
            return length;
        }
    }
    public int Version {
        get {
            return version;
        }
    }
    public byte[] Random2 {
        get {
            return random;
        }
    }
    public byte[] SessionId {
        get {
            return sessionId;
        }
    }
    public Rebex.Net.TlsCipher Cipher {
        get {
            return cipher;
        }
    }
    public System.Nullable<ErrorReason> NegotiatedVersion {
        get {
            return negotiatedVersion;
        }
    }
    public byte[] GetVerifyData() {
        return GetExtensionData(ExtensionFlag.rdez);
    }
    public override void WriteTo(byte[] buffer, int offset) {
        base.WriteTo(buffer, offset);
        buffer[offset + 4] = (byte)(version >> 8 & 255);
        buffer[offset + 5] = (byte)(version & 255);
        offset = offset + 6;
        random.CopyTo(buffer, offset);
        offset = offset + random.Length;
        buffer[offset] = (byte)sessionId.Length;
        sessionId.CopyTo(buffer, offset + 1);
        offset = offset + (1 + sessionId.Length);
        buffer[offset] = (byte)(cipherSuiteId >> 8);
        buffer[offset + 1] = (byte)(cipherSuiteId & 255);
        buffer[offset + 2] = compressionMethod;
        offset = offset + 3;
        // Without maox, no extensions length is written either, which matches Length.
        if (maox == null) {
            return;
        }
        int extensionsLength = maox.Length;
        buffer[offset] = (byte)(extensionsLength >> 8);
        buffer[offset + 1] = (byte)(extensionsLength & 255);
        offset = offset + 2;
        maox.CopyTo(buffer, offset);
    }
}
