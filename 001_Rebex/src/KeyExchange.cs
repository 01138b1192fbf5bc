/// <summary>
/// Base for key-exchange methods: a subclass runs Exchange on a session with both version strings
/// and init messages, and hands back a HashDerivation, the exchange hash and the server's key.
/// Helpers write four-byte integers and length-prefixed data to a stream. CheckServerSignature
/// builds the server key from the blob, as a certificate when rsmy maps the host key algorithm to
/// Certificate, and otherwise as a raw key that must match that algorithm or it throws. A bad
/// signature is returned rather than thrown, and null means valid. EnsurePositive needs a non-empty
/// array and prepends a zero when the top bit is set: 80 01 becomes 00 80 01, while 7F stays.
/// </summary>
abstract class KeyExchange
{
    readonly string hostKeyAlgorithm;

    public KeyExchange(string hostKeyAlgorithm)
    {
        this.hostKeyAlgorithm = hostKeyAlgorithm;
    }

    public abstract void Exchange(Rebex.Net.SshSession session, byte[] clientVersion, byte[] serverVersion, byte[] clientInit, byte[] serverInit, out HashDerivation derivation, out byte[] exchangeHash, out Rebex.Net.SshPublicKey serverKey);

    protected static void WriteLengthPrefixed(System.IO.Stream stream, byte[] data)
    {
        byte[] bytes = System.BitConverter.GetBytes(data.Length);
        if (System.BitConverter.IsLittleEndian)
        {
            System.Array.Reverse(bytes, 0, bytes.Length);
        }
        stream.Write(bytes, 0, bytes.Length);
        stream.Write(data, 0, data.Length);
    }

    protected static void WriteUInt32(System.IO.Stream stream, int value)
    {
        byte[] bytes = System.BitConverter.GetBytes(value);
        if (System.BitConverter.IsLittleEndian)
        {
            System.Array.Reverse(bytes, 0, bytes.Length);
        }
        stream.Write(bytes, 0, bytes.Length);
    }

    protected Rebex.Net.SshException CheckServerSignature(byte[] keyBlob, byte[] data, byte[] signature, out Rebex.Net.SshPublicKey serverKey)
    {
        switch (Rebex.Net.SshPublicKey.rsmy(this.hostKeyAlgorithm))
        {
            case Rebex.Net.SshHostKeyAlgorithm.Certificate:
                Rebex.Security.Certificates.Certificate cert = new Rebex.Security.Certificates.Certificate(keyBlob);
                serverKey = new Rebex.Net.SshPublicKey(cert);
                break;
            default:
                serverKey = new Rebex.Net.SshPublicKey(keyBlob);
                if (serverKey.KeyAlgorithm != Rebex.Net.SshPublicKey.rsmy(this.hostKeyAlgorithm))
                    throw new Rebex.Net.SshException(ResultCode2.fwin, "Host key algorithm mismatch.");
                break;
        }

        if (!serverKey.rsne(data, signature, this.hostKeyAlgorithm))
            return new Rebex.Net.SshException(ResultCode2.fwin, "Server signature is not valid.");

        return null;
    }

    internal static byte[] EnsurePositive(byte[] value)
    {
        if (value[0] < 0x80)
            return value;

        byte[] tmp = new byte[value.Length + 1];
        value.CopyTo(tmp, 1);
        return tmp;
    }
}
