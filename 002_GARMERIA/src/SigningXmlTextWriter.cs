/*
 * Buffers everything written into a string and counts element depth from the Envelope element.
 * Once that element closes, it signs the buffered XML with the given certificate, stores the
 * unsigned text in EET.SOAPXML, writes the signed text raw to the wrapped writer, then flushes and
 * closes that writer.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace GARMERIA
{
    public class SigningXmlTextWriter : XmlTextWriter
    {
        private XmlWriter _inner;
        private StringBuilder _builder;
        /// <summary>
        /// -1 until an Envelope starts, then the depth counted from it, with the Envelope itself at
        /// 1; 0 means the Envelope has just closed.
        /// </summary>
        private int _level;
        private X509Certificate2 _cert;

        public SigningXmlTextWriter(XmlWriter inner, X509Certificate2 cert) : this(inner, cert, new StringBuilder())
        {
        }

        /// <summary>
        /// The base writer writes into the same StringBuilder held in _builder, so _builder always
        /// has all text written so far.
        /// </summary>
        private SigningXmlTextWriter(XmlWriter inner, X509Certificate2 cert, StringBuilder builder) : base(new StringWriter(builder))
        {
            _level = -1;
            _inner = inner;
            _cert = cert;
            _builder = builder;
        }


        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            base.WriteStartElement(prefix, localName, ns);
            if (localName.Equals("Envelope", StringComparison.OrdinalIgnoreCase))
            {
                // A second Envelope is rejected, even after the first has closed, because _level
                // then stays at 0.
                if (_level >= 0)
                {
                    throw new XmlException("XML contains more than one Envelope elements.");
                }
                _level = 1;
            }
            else if (_level > 0)
            {
                _level++;
            }
        }

        public override void WriteEndElement()
        {
            base.WriteEndElement();
            if (_level > 0)
            {
                _level--;
            }
            // Example: Envelope start sets 1, Body start 2, Body end 1, Envelope end 0, so signing
            // happens at the Envelope's end tag.
            if (_level == 0)
            {
                var xml = _builder.ToString();
                var signedXml = XmlSigner.SignXml(xml, _cert);
                EET.SOAPXML = xml;
                _inner.WriteRaw(signedXml);
                _inner.Flush();
                _inner.Close();
            }
        }
    }
}
