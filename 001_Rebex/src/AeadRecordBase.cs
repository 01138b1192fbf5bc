/// <summary>
/// Gives GCM record transforms a 12-byte nonce seeded from the IV and a reusable 13-byte
/// additional-data buffer.
/// </summary>
internal abstract class AeadRecordBase : TransformBase
{
    protected readonly byte[] nonce;

    protected readonly byte[] additionalData;

    public AeadRecordBase(byte[] iv)
    {
        nonce = new byte[12];
        additionalData = new byte[13];
        iv.CopyTo(nonce, 0);
    }
}
