/*
 * Reads a single element, checks its embedded certificate and signature through XmlSigner, and
 * records the certificate and outcome in EET. It then returns a new reader over the same XML with
 * its header removed.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace GARMERIA
{
    public class VerifyingXmlTextReader
    {
        public VerifyingXmlTextReader()
        {
        }

        public static XmlReader Create(XmlReader input)
        {
            var contentNodeType = input.MoveToContent();
            var xml = input.ReadOuterXml();
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new XmlException("XML has no content.");
            }
            // After ReadOuterXml the reader is past the element, so any further node counts as
            // extra content and is rejected.
            var moreContent = input.Read();
            if (moreContent)
            {
                throw new XmlException("XML contains more data than expected.");
            }

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.LoadXml(xml);
            var cert = XmlSigner.GetCertificate(doc);
            // A missing certificate makes both checks false, so SoapResponseTrusted is then false.
            bool certTrusted = cert != null && cert.Verify();
            bool signatureTrusted = cert != null && XmlSigner.VerifyXml(doc, cert);

            EET.SoapCertificate = cert;
            EET.SoapResponseTrusted = certTrusted && signatureTrusted;

            var xmlWithoutSignature = XmlSigner.RemoveHeader(xml);
            return new XmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes(xmlWithoutSignature)));
        }       
    }
}
