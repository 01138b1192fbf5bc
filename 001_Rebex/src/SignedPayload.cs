/*
 * Pairs data bytes with a signature scheme. The constructor rejects the default scheme value but
 * accepts any data.
 */
using Rebex.Utils;
using System;

internal class SignedPayload
{
    [ReadOnlyField]
    private ByteSegment<byte> data;
    private SignatureScheme signatureAlgorithm;

    public SignedPayload(ByteSegment<byte> data, SignatureScheme signatureAlgorithm)
    {
        // The default enum value counts as an unspecified scheme, so a constructed payload always
        // has a chosen one.
        if (signatureAlgorithm == default(SignatureScheme))
        {

            throw new ArgumentException("signatureAlgorithm");
        }
        this.signatureAlgorithm = signatureAlgorithm;
        this.data = data;
    }

    public ByteSegment<byte> Data
    {
        get
        {
            return this.data;
        }
    }

    public SignatureScheme SignatureAlgorithm
    {
        get
        {
            return this.signatureAlgorithm;
        }
        private set
        {
            this.signatureAlgorithm = value;
        }
    }
}
