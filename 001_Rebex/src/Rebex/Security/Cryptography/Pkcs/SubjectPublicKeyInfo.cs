namespace Rebex.Security.Cryptography.Pkcs
{
    using System;
    using System.Security.Cryptography;

    using Rebex.Security.Cryptography;
    using Rebex.Security.Certificates;
    using Rebex.Security.Cryptography.Asn1;

    /// <summary>
    /// Represents the subject's public key. This class has been deprecated and will be removed. Use <see cref="T:Rebex.Security.Cryptography.Pkcs.PublicKeyInfo"/> class instead.
    /// </summary>
    [Serializable]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class SubjectPublicKeyInfo : PublicKeyInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Rebex.Security.Cryptography.Pkcs.SubjectPublicKeyInfo"/> class. This class has been deprecated and will be removed. Use <see cref="T:Rebex.Security.Cryptography.Pkcs.PublicKeyInfo"/> class instead.
        /// </summary>
        [Obsolete("This class has been deprecated and will be removed. Use PublicKeyInfo class instead.", true)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public SubjectPublicKeyInfo()
        {
        }

        internal SubjectPublicKeyInfo(bool dummy) : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Rebex.Security.Cryptography.Pkcs.SubjectPublicKeyInfo"/> class using the provided RSA parameters. This class has been deprecated and will be removed. Use <see cref="T:Rebex.Security.Cryptography.Pkcs.PublicKeyInfo"/> class instead.
        /// </summary>
        /// <param name="parameters">The RSA parameters.</param>
        [Obsolete("This class has been deprecated and will be removed. Use PublicKeyInfo class instead.", true)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public SubjectPublicKeyInfo(RSAParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Rebex.Security.Cryptography.Pkcs.SubjectPublicKeyInfo"/> class using the provided DSA parameters. This class has been deprecated and will be removed. Use <see cref="T:Rebex.Security.Cryptography.Pkcs.PublicKeyInfo"/> class instead.
        /// </summary>
        /// <param name="parameters">The DSA parameters.</param>
        [Obsolete("This class has been deprecated and will be removed. Use PublicKeyInfo class instead.", true)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public SubjectPublicKeyInfo(DSAParameters parameters)
            : base(parameters)
        {
        }
    }
}
