/*
 * Enumerations of the EET v3 schema's digest, cipher and encoding names for BKP and PKP; each
 * allows only the one value it declares, which XmlSerializer writes as its name. Also declares the
 * completion handler type for OdeslaniTrzby.
 */
namespace GARMERIA.WebReference
{
    using System.Xml.Serialization;

    [XmlType(Namespace = "http://fs.mfcr.cz/eet/schema/v3")]
    public enum BkpDigestType { SHA1 }

    [XmlType(Namespace = "http://fs.mfcr.cz/eet/schema/v3")]
    public enum BkpEncodingType { base16 }

    [XmlType(Namespace = "http://fs.mfcr.cz/eet/schema/v3")]
    public enum PkpDigestType { SHA256 }

    [XmlType(Namespace = "http://fs.mfcr.cz/eet/schema/v3")]
    public enum PkpCipherType { RSA2048 }

    [XmlType(Namespace = "http://fs.mfcr.cz/eet/schema/v3")]
    public enum PkpEncodingType { base64 }

    public delegate void OdeslaniTrzbyCompletedEventHandler(object sender, OdeslaniTrzbyCompletedEventArgs e);
}
