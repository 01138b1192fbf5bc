/// <summary>
/// Holds a client's opening offer and writes it in wire form. Length sizes the message from the
/// fields, so a caller can allocate the buffer that WriteTo then fills in the same layout. The
/// query methods read the offer back: the two-byte cipher suite list feeds GetCipherSuiteMap and
/// GetRenegotiationInfo, and the base class's extension data feeds the version and renegotiation
/// lookups. ReadVersion2Hello fills the same fields from an old-style offer.
/// </summary>
internal class ClientHello : HelloMessage {
    private int version;
    private byte[] random;
    private byte[] sessionId;
    private byte[] cipherSuites;
    private byte[] compressionMethods;
    private byte[] serverName;
    public override int Length {
        get {
            // 42 is the four-byte header, two version bytes, 32 random bytes, and the one-, two-
            // and one-byte length prefixes of the session id, cipher suites and compression
            // methods.
            int length = 42 + sessionId.Length + cipherSuites.Length + compressionMethods.Length;
            if (serverName != null || maox != null) {
                length = length + 2;
            }
            if (serverName != null) {
                length = length + serverName.Length + 9;
            }
            if (maox != null) {
                length = length + maox.Length;
            }
            return length;
        }
    }
    public int Version {
        get {
            return version;
        }
    }
    public byte[] Random {
        get {
            return random;
        }
    }
    public byte[] SessionId {
        get {
            return sessionId;
        }
    }
    public System.Nullable<ErrorReason> SelectSupportedVersion(Rebex.Net.TlsParameters parameters, Rebex.Net.TlsProtocol protocol) {
        byte[] data = GetExtensionData(ExtensionFlag.rdew);
        if (data == null || data.Length < 2) {
            return null;
        }
        // Entries follow a two-byte big-endian length, so for data 00 04 03 04 03 03 the end is 6
        // and the entries are 0x0304 and then 0x0303. An odd end, or one past the data, gives
        // null, the same as no match.
        int end = 2 + (data[0] * 256 + data[1]);
        if ((end & 1) != 0 || end > data.Length) {
            return null;
        }
        // Entries are tried in the client's order, so the first one that parameters.uvbn accepts
        // wins.
        for (int offset = 2; offset < end; offset = offset + 2) {
            ErrorReason candidate = (ErrorReason)(data[offset] * 256 + data[offset + 1]);
            if (parameters.uvbn(candidate, protocol)) {
                return new System.Nullable<ErrorReason>(candidate);
            }
        }
        return null;
    }
    public byte[] GetRenegotiationInfo() {
        byte[] data = GetExtensionData(ExtensionFlag.rdez);
        // Extension data takes precedence, and the suite list is searched only when that data is
        // absent.
        if (data != null) {
            return data;
        }
        for (int i = 0; i < cipherSuites.Length; i = i + 2) {
            Rebex.Net.TlsCipherSuiteId id = (Rebex.Net.TlsCipherSuiteId)((cipherSuites[i] << 8) + cipherSuites[i + 1]);
            if (id == Rebex.Net.TlsCipherSuiteId.EMPTY_RENEGOTIATION_INFO_SCSV) {
                // This is a single zero byte, the same as extension data with an empty value; null
                // means the client signalled neither.
                return new byte[1];
            }
        }
        return null;
    }
    public System.Collections.Generic.Dictionary<Rebex.Net.TlsCipherSuite, Rebex.Net.TlsCipherSuiteId> GetCipherSuiteMap() {
        System.Collections.Generic.Dictionary<Rebex.Net.TlsCipherSuite, Rebex.Net.TlsCipherSuiteId> map = new System.Collections.Generic.Dictionary<Rebex.Net.TlsCipherSuite, Rebex.Net.TlsCipherSuiteId>();
        for (int i = 0; i < cipherSuites.Length; i = i + 2) {
            Rebex.Net.TlsCipherSuiteId id = (Rebex.Net.TlsCipherSuiteId)((cipherSuites[i] << 8) + cipherSuites[i + 1]);
            // Ids that fcql maps to None are skipped, and a later id that maps to the same suite
            // replaces an earlier one.
            Rebex.Net.TlsCipherSuite suite = Rebex.Net.TlsCipher.fcql(id);
            if (suite != Rebex.Net.TlsCipherSuite.None) {
                map[suite] = id;
            }
        }
        return map;
    }
    public override void WriteTo(byte[] buffer, int offset) {
        base.WriteTo(buffer, offset);
        buffer[offset + 4] = (byte)(version >> 8 & 255);
        buffer[offset + 5] = (byte)(version & 255);
        offset = offset + 6;
        random.CopyTo(buffer, offset);
        offset = offset + random.Length;
        // The session id length takes a single byte.
        buffer[offset] = (byte)sessionId.Length;
        sessionId.CopyTo(buffer, offset + 1);
        offset = offset + (1 + sessionId.Length);
        buffer[offset] = (byte)(cipherSuites.Length >> 8);
        buffer[offset + 1] = (byte)(cipherSuites.Length & 255);
        cipherSuites.CopyTo(buffer, offset + 2);
        offset = offset + (2 + cipherSuites.Length);
        buffer[offset] = (byte)compressionMethods.Length;
        compressionMethods.CopyTo(buffer, offset + 1);
        offset = offset + (1 + compressionMethods.Length);
        if (serverName != null || maox != null) {
            // This counts everything after the two-byte field: the nine header bytes plus the
            // name, and the maox bytes, which are appended unchanged.
            int extensionsLength = (serverName != null ? serverName.Length + 9 : 0) + (maox != null ? maox.Length : 0);
            buffer[offset] = (byte)(extensionsLength >> 8);
            buffer[offset + 1] = (byte)(extensionsLength & 255);
            offset = offset + 2;
        }
        if (serverName != null) {
            int nameLength = serverName.Length;
            // The server name extension is type 0 0, extension length n+5, list length n+3, name
            // type 0, then name length n; an 11-byte name gives 00 10, 00 0E and 00 0B.
            buffer[offset] = 0;
            buffer[offset + 1] = 0;
            buffer[offset + 2] = (byte)(nameLength + 5 >> 8);
            buffer[offset + 3] = (byte)(nameLength + 5 & 255);
            buffer[offset + 4] = (byte)(nameLength + 3 >> 8);
            buffer[offset + 5] = (byte)(nameLength + 3 & 255);
            buffer[offset + 6] = 0;
            buffer[offset + 7] = (byte)(nameLength >> 8);
            buffer[offset + 8] = (byte)(nameLength & 255);
            serverName.CopyTo(buffer, offset + 9);
            offset = offset + (9 + serverName.Length);
        }
        if (maox != null) {
            maox.CopyTo(buffer, offset);
        }
    }
    private void ReadVersion2Hello(byte[] data, int offset, int length) {
        // Byte 0 is skipped, followed by the version, cipher spec length, session id length and
        // challenge length, each two bytes big-endian, so nine bytes is the minimum.
        if (length < 9 || offset < 0 || offset > data.Length - length) {
            throw new Rebex.Net.TlsException(AlertDescription.InternalError, "Invalid message.");
        }
        version = (data[offset + 1] << 8) + data[offset + 2];
        int cipherSpecLength = (data[offset + 3] << 8) + data[offset + 4];
        int sessionIdLength = (data[offset + 5] << 8) + data[offset + 6];
        int challengeLength = (data[offset + 7] << 8) + data[offset + 8];
        if (cipherSpecLength % 3 != 0 || 9 + cipherSpecLength + sessionIdLength + challengeLength > length) {
            throw new Rebex.Net.TlsException(AlertDescription.InternalError, "Invalid message.");
        }
        System.Collections.ArrayList suites = new System.Collections.ArrayList();
        int position = offset + 9;
        for (int read = 0; read < cipherSpecLength; read = read + 3) {
            // Only specs with a zero first byte are kept, and their low two bytes become a suite
            // id.
            if (data[position] == 0) {
                suites.Add(data[position + 1]);
                suites.Add(data[position + 2]);
            }
            position = position + 3;
        }
        cipherSuites = (byte[])suites.ToArray(typeof(byte));
        sessionId = new byte[sessionIdLength];
        System.Array.Copy(data, position, sessionId, 0, sessionIdLength);
        position = position + sessionIdLength;
        random = new byte[32];
        // The challenge is right-aligned: a 16-byte challenge leaves bytes 0 to 15 zero and fills
        // 16 to 31, and a longer one keeps only its last 32 bytes.
        if (challengeLength > 0) {
            if (challengeLength <= 32) {
                System.Array.Copy(data, position, random, 32 - challengeLength, challengeLength);
            } else {
                System.Array.Copy(data, position + challengeLength - 32, random, 0, 32);
            }
        }
        // Old-style offers have no compression list, so WriteTo writes a zero length here.
        compressionMethods = new byte[0];
    }
}
