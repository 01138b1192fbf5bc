/// <summary>
/// Writes a signature proof: an optional two-byte algorithm pair, then a two-byte signature length
/// and the signature itself. GetHashAlgorithms chooses the hash used for the signature from the
/// certificate's key type and the stated hash.
/// </summary>
internal class CertificateVerifyMessage2 : HandshakeMessage2 {
    private System.Nullable<Rebex.Security.Certificates.SignatureHashAlgorithm> hashAlgorithm;
    private System.Nullable<Rebex.Security.Certificates.KeyAlgorithm> keyAlgorithm;
    private byte[] signature;
    public override int Length {
        get {
            // Six is the four-byte header plus the two-byte signature length; the algorithm pair
            // adds two only when both parts are set, as in WriteTo.
            int length = signature.Length + 6;
            if (hashAlgorithm.HasValue && keyAlgorithm.HasValue) {
                length = length + 2;
            }
            return length;
        }
    }
    public byte[] Signature {
        get {
            return signature;
        }
    }
    public override void WriteTo(byte[] buffer, int offset) {
        base.WriteTo(buffer, offset);
        offset = offset + 4;
        if (hashAlgorithm.HasValue && keyAlgorithm.HasValue) {
            HandshakeMessage2.WriteSignatureAlgorithms(hashAlgorithm.Value, keyAlgorithm.Value, buffer, ref offset);
        }
        buffer[offset] = (byte)(signature.Length >> 8 & 255);
        buffer[offset + 1] = (byte)(signature.Length & 255);
        signature.CopyTo(buffer, offset + 2);
    }
    public void GetHashAlgorithms(Rebex.Security.Certificates.KeyAlgorithm certificateKeyAlgorithm, out Rebex.Security.Cryptography.HashingAlgorithmId hashingAlgorithm, out Rebex.Security.Certificates.SignatureHashAlgorithm signatureAlgorithm) {
        // DSA accepts only SHA1: an unset hash counts as SHA1, and any other stated hash throws.
        if (certificateKeyAlgorithm == Rebex.Security.Certificates.KeyAlgorithm.DSA) {
            if (hashAlgorithm.GetValueOrDefault(Rebex.Security.Certificates.SignatureHashAlgorithm.SHA1) != Rebex.Security.Certificates.SignatureHashAlgorithm.SHA1) {
                throw new Rebex.Net.TlsException(AlertDescription.InternalError, "Unexpected algorithm.");
            }
            hashingAlgorithm = Rebex.Security.Cryptography.HashingAlgorithmId.SHA1;
            signatureAlgorithm = Rebex.Security.Certificates.SignatureHashAlgorithm.SHA1;
            return;
        }
        // Other keys use the stated hash, or MD5SHA1 when none was given, and kfyl maps that to a
        // hashing id.
        signatureAlgorithm = hashAlgorithm.GetValueOrDefault(Rebex.Security.Certificates.SignatureHashAlgorithm.MD5SHA1);
        hashingAlgorithm = AlgorithmIdentifiers.kfyl(signatureAlgorithm);
    }
}
