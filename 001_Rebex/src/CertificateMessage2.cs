/// <summary>
/// Writes a certificate list: a three-byte total length, then each certificate in chain order as a
/// three-byte length followed by its raw bytes.
/// </summary>
internal class CertificateMessage2 : HandshakeMessage2 {
    private Rebex.Security.Certificates.CertificateChain chain;
    private int chainLength;
    public override int Length {
        get {
            // This is four header bytes plus three for the list length. chainLength must equal the
            // sum of three plus the raw length for each certificate, or Length and WriteTo
            // disagree.
            return chainLength + 7;
        }
    }
    public override void WriteTo(byte[] buffer, int offset) {
        base.WriteTo(buffer, offset);
        offset = offset + 4;
        buffer[offset] = (byte)(chainLength >> 16 & 255);
        buffer[offset + 1] = (byte)(chainLength >> 8 & 255);
        buffer[offset + 2] = (byte)(chainLength & 255);
        offset = offset + 3;
        for (int i = 0; i < chain.Count; i = i + 1) {
            byte[] raw = chain[i].GetRawCertData();
            buffer[offset] = (byte)(raw.Length >> 16 & 255);
            buffer[offset + 1] = (byte)(raw.Length >> 8 & 255);
            buffer[offset + 2] = (byte)(raw.Length & 255);
            offset = offset + 3;
            raw.CopyTo(buffer, offset);
            offset = offset + raw.Length;
        }
    }
    public Rebex.Security.Certificates.KeyAlgorithm LeafKeyAlgorithm {
        get {
            // An empty chain yields Unsupported instead of reading a leaf.
            if (chain.Count == 0) {
                return Rebex.Security.Certificates.KeyAlgorithm.Unsupported;
            }
            return chain.LeafCertificate.KeyAlgorithm;
        }
    }
    public Rebex.Security.Certificates.CertificateChain Chain {
        get {
            return chain;
        }
    }
}
