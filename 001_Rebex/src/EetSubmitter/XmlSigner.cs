/*
 * Signs a SOAP envelope string with RSA-SHA256. It parses the XML, tags soap:Body with id "Body",
 * signs only that element using exclusive canonicalization, wraps the resulting Signature in a
 * wss:Security element, and places it in soap:Header, creating the header when absent. Because the
 * reference covers only the body, adding the header after ComputeSignature leaves the signature
 * valid.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Deployment.Internal.CodeSigning;

namespace EetSubmitter {
    public sealed class XmlSigner  {
        const string STR_SOAP_NS = @"http://schemas.xmlsoap.org/soap/envelope/";
        const string STR_SOAPSEC_NS = @"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";


        /// <summary>
        /// The certificate must carry an RSACryptoServiceProvider private key that allows export;
        /// otherwise key is null or ExportParameters(true) throws.
        /// </summary>
        public static string SignXml(string xml, X509Certificate2 cert) {
            // #1 CryptoConfig
            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            RSACryptoServiceProvider key = cert.PrivateKey as RSACryptoServiceProvider;
            RSACryptoServiceProvider key2 = new RSACryptoServiceProvider();
            // The private parameters are copied into a new provider, and this copy, not
            // cert.PrivateKey, becomes the SigningKey below.
            key2.ImportParameters(key.ExportParameters(true));


            // #3 open prepare soap body...
            XmlDocument soapDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch DTDs or other external resources named in
            // the input.
            soapDoc.XmlResolver = null;
            soapDoc.LoadXml(xml);


            XmlNamespaceManager soapMgr = new XmlNamespaceManager(soapDoc.NameTable);
            soapMgr.AddNamespace("soap", STR_SOAP_NS);
            soapMgr.AddNamespace("wss", STR_SOAPSEC_NS);

            // #4 assign needed id attribute
            XmlElement body = soapDoc.DocumentElement.SelectSingleNode("//soap:Body", soapMgr) as XmlElement;
            if (body == null) {
                throw new XmlException("No body tag found.");
            }
            // SignedXml resolves "#Body" by finding an element whose Id or id attribute equals
            // "Body", so this value must match refId.Uri. Any existing id on the body is
            // overwritten.
            body.SetAttribute("id", "Body");
            

            // #5 here comes the magic..
            SignedXml signedXml = new SignedXml(soapDoc);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(cert, X509IncludeOption.EndCertOnly));
            signedXml.SigningKey = key2;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            // This URI resolves only because of the AddAlgorithm registration at the top of the
            // method.
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

            Reference refId = new Reference();
            refId.Uri = "#Body";
            refId.AddTransform(new XmlDsigExcC14NTransform());
            refId.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
            signedXml.AddReference(refId);

            signedXml.ComputeSignature();
            key2.Dispose();
            XmlElement xmlDigitalSignature = signedXml.GetXml();


            XmlElement wsSecurity = soapDoc.CreateElement("wss", "Security", STR_SOAPSEC_NS);
            wsSecurity.SetAttribute("mustUnderstand", STR_SOAP_NS, "1");
            wsSecurity.AppendChild(xmlDigitalSignature);


            // #6 need header ? create it..
            XmlElement header = soapDoc.DocumentElement.SelectSingleNode("//soap:Header", soapMgr) as XmlElement;
            if (header == null) {
                header = soapDoc.CreateElement("soap", "Header", STR_SOAP_NS);
            }
            header.AppendChild(wsSecurity);
            // A header found by the query is already in the tree. Only a newly created header has
            // no parent, and ImportNode inserts a deep copy of it as the envelope's first child.
            if (header.ParentNode == null) {
                soapDoc.DocumentElement.PrependChild(soapDoc.ImportNode(header, true));
            }
            
            // The returned string therefore starts with the envelope element, without an XML
            // declaration.
            if (soapDoc.FirstChild is XmlDeclaration) {
                soapDoc.RemoveChild(soapDoc.FirstChild);
            }

            return soapDoc.OuterXml;
        }

        const string STR_WSU_NS = @"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        /// <summary>
        /// The certificate that signed a SOAP answer: the wsse:BinarySecurityToken in the header, else the
        /// X509Data of the signature's KeyInfo; null when there is none.
        /// </summary>
        public static X509Certificate2 GetCertificate(XmlDocument doc) {
            XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
            mgr.AddNamespace("wss", STR_SOAPSEC_NS);
            mgr.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            XmlNode token = doc.SelectSingleNode("//wss:BinarySecurityToken", mgr) ?? doc.SelectSingleNode("//ds:Signature/ds:KeyInfo/ds:X509Data/ds:X509Certificate", mgr);
            if (token == null) {
                return null;
            }
            return new X509Certificate2(Convert.FromBase64String(token.InnerText.Trim()));
        }

        /// <summary>
        /// Whether the document's XML signature holds under the certificate's key.
        /// </summary>
        public static bool VerifyXml(XmlDocument doc, X509Certificate2 cert) {
            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            XmlElement signature = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0] as XmlElement;
            if (signature == null) {
                return false;
            }
            SignedXml signedXml = new WsuSignedXml(doc);
            signedXml.LoadXml(signature);
            return signedXml.CheckSignature(cert, true);
        }

        /// <summary>
        /// The SOAP envelope without its soap:Header (the signature), as a string.
        /// </summary>
        public static string RemoveHeader(string xml) {
            XmlDocument soapDoc = new XmlDocument();
            soapDoc.XmlResolver = null;
            soapDoc.PreserveWhitespace = true;
            soapDoc.LoadXml(xml);
            XmlNamespaceManager soapMgr = new XmlNamespaceManager(soapDoc.NameTable);
            soapMgr.AddNamespace("soap", STR_SOAP_NS);
            XmlNode header = soapDoc.DocumentElement.SelectSingleNode("soap:Header", soapMgr);
            if (header != null) {
                header.ParentNode.RemoveChild(header);
            }
            return soapDoc.OuterXml;
        }

        // Finds the signed element by wsu:Id too, which the service's answers use on soap:Body.
        sealed class WsuSignedXml : SignedXml {
            public WsuSignedXml(XmlDocument doc) : base(doc) {
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue) {
                return base.GetIdElement(document, idValue)
                    ?? document.SelectSingleNode("//*[@*[local-name()='Id' and namespace-uri()='" + STR_WSU_NS + "']='" + idValue + "']") as XmlElement;
            }
        }
    }
}
