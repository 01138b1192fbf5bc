/// <summary>
/// Writes a certificate request: a one-byte count and the list of certificate types, then an
/// optional list of two-byte signature algorithm codes with a two-byte length, then authority
/// names. The names list has a two-byte total length, and each name carries its own two-byte
/// length.
/// </summary>
internal class CertificateRequestMessage2 : HandshakeMessage2 {
    private byte[] certificateTypes;
    private ushort[] signatureAlgorithms;
    private Rebex.Security.Certificates.DistinguishedName[] authorities;
    public Rebex.Security.Certificates.DistinguishedName[] Authorities {
        get {
            return authorities;
        }
    }
    public override int Length {
        get {
            int length = 4;
            length = length + (1 + certificateTypes.Length);
            if (signatureAlgorithms != null) {
                // The algorithm list appears only when signatureAlgorithms is non-null; an empty
                // array still writes a zero length.
                length = length + (2 + signatureAlgorithms.Length * 2);
            }
            length = length + 2;
            for (int i = 0; i < authorities.Length; i = i + 1) {
                // ToArray is called here and again in WriteTo, and both calls must yield the same
                // length.
                length = length + (authorities[i].ToArray().Length + 2);
            }
            return length;
        }
    }
    public override void WriteTo(byte[] buffer, int offset) {
        base.WriteTo(buffer, offset);
        offset = offset + 4;
        buffer[offset] = (byte)certificateTypes.Length;
        offset = offset + 1;
        certificateTypes.CopyTo(buffer, offset);
        offset = offset + certificateTypes.Length;
        if (signatureAlgorithms != null) {
            int algorithmsLength = signatureAlgorithms.Length * 2;
            buffer[offset] = (byte)(algorithmsLength >> 8 & 255);
            buffer[offset + 1] = (byte)(algorithmsLength & 255);
            offset = offset + 2;
            for (int i = 0; i < signatureAlgorithms.Length; i = i + 1) {
                buffer[offset] = (byte)(signatureAlgorithms[i] >> 8);
                buffer[offset + 1] = (byte)(signatureAlgorithms[i] & 255);
                offset = offset + 2;
            }
        }
        // Two bytes are reserved for the authorities length, which is known only after the names
        // are written and is filled in afterwards.
        offset = offset + 2;
        int start = offset;
        for (int i = 0; i < authorities.Length; i = i + 1) {
            byte[] name = authorities[i].ToArray();
            buffer[offset] = (byte)(name.Length >> 8 & 255);
            buffer[offset + 1] = (byte)(name.Length & 255);
            offset = offset + 2;
            name.CopyTo(buffer, offset);
            offset = offset + name.Length;
        }
        // For example, names of 10 and 20 bytes give (2+10)+(2+20) = 34, and no names give 0.
        int authoritiesLength = offset - start;
        buffer[start - 2] = (byte)(authoritiesLength >> 8 & 255);
        buffer[start - 1] = (byte)(authoritiesLength & 255);
    }
}
