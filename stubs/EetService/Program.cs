// Stand-in for the Czech EET SOAP service (elektronicka evidence trzeb, protocol v3), written for tests.
// It checks each signed Trzba request (XML, WS-Security signature, DIC, BKP, PKP, dates) and answers
// with a signed Odpoved: Potvrzeni with a fresh FIK, or Chyba, plus any Varovani that apply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace EetService;

static class Ns
{
    public const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    public const string Eet = "http://fs.mfcr.cz/eet/schema/v3";
    public const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    public const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
    public const string Ds = "http://www.w3.org/2000/09/xmldsig#";
    public const string Xmlns = "http://www.w3.org/2000/xmlns/";
    public const string X509v3 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
    public const string Base64 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
}

/// <summary>SignedXml that also resolves wsu:Id, and refuses ambiguous ids (signature wrapping).</summary>
sealed class IdSignedXml : SignedXml
{
    public IdSignedXml(XmlDocument doc) : base(doc) { }

    public override XmlElement? GetIdElement(XmlDocument? document, string idValue)
    {
        if (document == null || string.IsNullOrEmpty(idValue)) return null;
        XmlElement? found = null;
        foreach (XmlElement e in document.GetElementsByTagName("*"))
        {
            if (e.GetAttribute("id") == idValue || e.GetAttribute("Id") == idValue || e.GetAttribute("ID") == idValue
                || e.GetAttribute("Id", Ns.Wsu) == idValue)
            {
                if (found != null && found != e) throw new CryptographicException("duplicate id " + idValue);
                found = e;
            }
        }
        return found;
    }
}

sealed class EetException(int kod, string text) : Exception(text)
{
    public int Kod { get; } = kod;
}

sealed record Outcome(string? Uuid, string? Bkp, string? Fik, int? Kod, string? ChybaText, List<(int, string)> Warnings);

static class Program
{
    static readonly Regex DicRe = new("^CZ[0-9]{8,10}$", RegexOptions.CultureInvariant);
    static X509Certificate2 signCert = null!;

    public static async Task Main(string[] argv)
    {
        var opts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < argv.Length; i += 2)
            if (argv[i].StartsWith("--")) opts[argv[i][2..]] = argv[i + 1];
        int port = opts.TryGetValue("port", out var p) ? int.Parse(p, CultureInfo.InvariantCulture) : 443;
        var tlsCert = X509CertificateLoader.LoadPkcs12FromFile(opts["tls-cert"], opts.GetValueOrDefault("tls-password"));
        signCert = X509CertificateLoader.LoadPkcs12FromFile(opts["sign-cert"], opts.GetValueOrDefault("sign-password"));
        if (signCert.GetRSAPrivateKey() == null) throw new ArgumentException("sign-cert has no RSA private key");

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k =>
        {
            void Listen(IPAddress a) => k.Listen(a, port, lo =>
            {
                lo.Protocols = HttpProtocols.Http1;
                lo.UseHttps(tlsCert, h => h.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13);
            });
            // Binds only to the loopback addresses on the given port (443 by default), while the
            // real service is reached on its public host.
            Listen(IPAddress.Loopback);
            if (Ipv6LoopbackWorks()) Listen(IPAddress.IPv6Loopback);
        });
        var app = builder.Build();
        app.Run(Handle);
        await app.StartAsync();
        Console.WriteLine($"listening on {port}");
        await app.WaitForShutdownAsync();
    }

    static bool Ipv6LoopbackWorks()
    {
        try
        {
            using var s = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
            s.Bind(new IPEndPoint(IPAddress.IPv6Loopback, 0));
            return true;
        }
        catch (SocketException) { return false; }
    }

    static async Task Handle(HttpContext ctx)
    {
        var req = ctx.Request;
        if (req.Path != "/eet/services/EETServiceSOAP/v3")
        {
            ctx.Response.StatusCode = 404;
            Console.WriteLine($"{Now()} {req.Method} {req.Path} -> 404");
            return;
        }
        if (req.Method != "POST")
        {
            ctx.Response.StatusCode = 405;
            Console.WriteLine($"{Now()} {req.Method} {req.Path} -> 405");
            return;
        }
        var ms = new MemoryStream();
        await req.Body.CopyToAsync(ms);
        var o = Process(ms.ToArray());
        byte[] answer = Encoding.UTF8.GetBytes(BuildAnswer(o));
        ctx.Response.StatusCode = 200;
        ctx.Response.ContentType = "text/xml; charset=utf-8";
        ctx.Response.ContentLength = answer.Length;
        await ctx.Response.Body.WriteAsync(answer);
        string what = o.Fik != null ? "fik=" + o.Fik : $"chyba kod={o.Kod}";
        string warn = o.Warnings.Count > 0 ? " varovani=" + string.Join(",", o.Warnings.Select(w => w.Item1)) : "";
        Console.WriteLine($"{Now()} POST {req.Path} uuid={o.Uuid} -> {what}{warn}");
    }

    static string Now() => DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

    static XmlElement? Child(XmlNode? parent, string ns, string local) =>
        parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == local && e.NamespaceURI == ns);

    static Outcome Process(byte[] body)
    {
        string? uuid = null, bkp = null;
        var warnings = new List<(int, string)>();
        try
        {
            // 1. XML and structure
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try
            {
                var rs = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using var xr = XmlReader.Create(new MemoryStream(body), rs);
                doc.Load(xr);
            }
            catch (XmlException) { throw new EetException(2, "Kodovani XML neni platne"); }

            var schemaError = new EetException(3, "XML zprava nevyhovela kontrole XML schematu");
            var env = doc.DocumentElement;
            if (env == null || env.LocalName != "Envelope" || env.NamespaceURI != Ns.Soap) throw schemaError;
            var soapBody = Child(env, Ns.Soap, "Body");
            var trzba = Child(soapBody, Ns.Eet, "Trzba");
            var hlav = Child(trzba, Ns.Eet, "Hlavicka");
            var data = Child(trzba, Ns.Eet, "Data");
            var kody = Child(trzba, Ns.Eet, "KontrolniKody");
            var pkpEl = Child(kody, Ns.Eet, "pkp");
            var bkpEl = Child(kody, Ns.Eet, "bkp");
            if (soapBody == null || hlav == null || data == null || pkpEl == null || bkpEl == null) throw schemaError;
            if (hlav.HasAttribute("uuid_zpravy")) uuid = hlav.GetAttribute("uuid_zpravy");
            bkp = bkpEl.InnerText.Trim();
            string[] required = ["dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba", "rezim"];
            // Only presence is checked here (these attributes and the elements above), and below
            // only that PKP is base64 and dat_trzby parses. The real EET service validates the
            // whole message against its XML schema and answers code 3 for any deviation, which
            // this stub lets through.
            if (!hlav.HasAttribute("uuid_zpravy") || !hlav.HasAttribute("dat_odesl") || !hlav.HasAttribute("prvni_zaslani")
                || required.Any(a => !data.HasAttribute(a)))
                throw schemaError;
            byte[] pkp;
            try { pkp = Convert.FromBase64String(pkpEl.InnerText.Trim()); }
            catch (FormatException) { throw schemaError; }
            if (!DateTimeOffset.TryParse(data.GetAttribute("dat_trzby"), CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var datTrzby))
                throw schemaError;

            // 2. WS-Security signature over the Body
            var cert = CheckSignature(doc, soapBody) ?? throw new EetException(4, "Neplatny podpis SOAP zpravy");

            // 3. DIC
            string dic = data.GetAttribute("dic_popl");
            if (!DicRe.IsMatch(dic)) throw new EetException(6, "DIC poplatnika ma chybnou strukturu");

            // 4. BKP = SHA-1 of the PKP bytes
            string hex = Convert.ToHexStringLower(SHA1.HashData(pkp));
            string expected = string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 8, 8)));
            if (!string.Equals(expected, bkp, StringComparison.OrdinalIgnoreCase))
                throw new EetException(5, "Neplatny kontrolni bezpecnostni kod poplatnika (BKP)");

            // 5. warnings
            if (dic != cert.GetNameInfo(X509NameType.SimpleName, false))
                warnings.Add((1, "DIC poplatnika v datove zprave se neshoduje s DIC v certifikatu"));
            if (data.HasAttribute("dic_poverujiciho") && !DicRe.IsMatch(data.GetAttribute("dic_poverujiciho")))
                warnings.Add((2, "Chybny format DIC poverujiciho poplatnika"));
            string plain = string.Join("|", new[] { "dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba" }
                .Select(data.GetAttribute));
            using (var rsa = cert.GetRSAPublicKey())
            {
                bool ok = rsa != null && rsa.VerifyData(Encoding.UTF8.GetBytes(plain), pkp, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                if (!ok) warnings.Add((3, "Chybna hodnota PKP"));
            }
            var now = DateTimeOffset.Now;
            if (datTrzby > now.AddMinutes(2))
                warnings.Add((4, "Datum a cas prijeti trzby je novejsi nez datum a cas prijeti zpravy"));
            if (datTrzby < now.AddDays(-5))
                warnings.Add((5, "Datum a cas prijeti trzby je vyrazne v minulosti"));

            // 6. verification mode
            string overeni = hlav.GetAttribute("overeni").Trim();
            if (overeni == "true" || overeni == "1")
                return new Outcome(uuid, bkp, null, 0, "Datovou zpravu evidovane trzby v overovacim modu se podarilo zpracovat", warnings);

            // 7. accepted
            string fik = Guid.NewGuid().ToString("D") + "-" + RandomNumberGenerator.GetHexString(2, lowercase: true);
            return new Outcome(uuid, bkp, fik, null, null, warnings);
        }
        catch (EetException e)
        {
            return new Outcome(uuid, bkp, null, e.Kod, e.Message, []);
        }
        catch (Exception e)
        {
            Console.WriteLine($"{Now()} internal error: {e.GetType().Name}: {e.Message}");
            return new Outcome(uuid, bkp, null, -1, "Docasna technicka chyba zpracovani - odeslete prosim datovou zpravu pozdeji", []);
        }
    }

    /// <summary>Returns the signer's certificate if the signature is valid and covers the Body, else null.</summary>
    static X509Certificate2? CheckSignature(XmlDocument doc, XmlElement soapBody)
    {
        var header = Child(doc.DocumentElement, Ns.Soap, "Header");
        var security = Child(header, Ns.Wsse, "Security");
        var sigEl = Child(security, Ns.Ds, "Signature")
                    ?? header?.GetElementsByTagName("Signature", Ns.Ds).OfType<XmlElement>().FirstOrDefault();
        if (sigEl == null) return null;
        try
        {
            var sx = new IdSignedXml(doc);
            sx.LoadXml(sigEl);
            X509Certificate2? cert = sx.KeyInfo?.OfType<KeyInfoX509Data>()
                .SelectMany(d => d.Certificates?.OfType<X509Certificate2>() ?? []).FirstOrDefault();
            var bst = security?.GetElementsByTagName("BinarySecurityToken", Ns.Wsse).OfType<XmlElement>().FirstOrDefault();
            if (cert == null && bst != null)
                cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(bst.InnerText.Trim()));
            if (cert == null) return null;
            bool covers = sx.SignedInfo!.References.OfType<Reference>()
                .Any(r => r.Uri is { Length: > 1 } u && u[0] == '#' && sx.GetIdElement(doc, u[1..]) == soapBody);
            if (!covers) return null;
            // Passing true verifies only the signature, so the certificate's validity period,
            // chain and issuer are never checked. The real service accepts only signing
            // certificates issued for EET by the Czech tax administration.
            return sx.CheckSignature(cert, true) ? cert : null;
        }
        catch (CryptographicException) { return null; }
        catch (FormatException) { return null; }
    }

    static string BuildAnswer(Outcome o)
    {
        string bodyId = "id-" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        string tokenId = "X509-" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        var sw = new StringWriter(CultureInfo.InvariantCulture);
        using (var w = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false }))
        {
            w.WriteStartElement("soapenv", "Envelope", Ns.Soap);
            w.WriteStartElement("soapenv", "Header", Ns.Soap);
            w.WriteStartElement("wsse", "Security", Ns.Wsse);
            w.WriteAttributeString("xmlns", "wsu", Ns.Xmlns, Ns.Wsu);
            w.WriteAttributeString("soapenv", "mustUnderstand", Ns.Soap, "1");
            w.WriteStartElement("wsse", "BinarySecurityToken", Ns.Wsse);
            w.WriteAttributeString("EncodingType", Ns.Base64);
            w.WriteAttributeString("ValueType", Ns.X509v3);
            w.WriteAttributeString("wsu", "Id", Ns.Wsu, tokenId);
            w.WriteString(Convert.ToBase64String(signCert.RawData));
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteStartElement("soapenv", "Body", Ns.Soap);
            w.WriteAttributeString("xmlns", "wsu", Ns.Xmlns, Ns.Wsu);
            w.WriteAttributeString("wsu", "Id", Ns.Wsu, bodyId);
            w.WriteStartElement("eet", "Odpoved", Ns.Eet);
            w.WriteStartElement("eet", "Hlavicka", Ns.Eet);
            if (o.Uuid != null) w.WriteAttributeString("uuid_zpravy", o.Uuid);
            if (o.Bkp != null) w.WriteAttributeString("bkp", o.Bkp);
            w.WriteAttributeString(o.Fik != null ? "dat_prij" : "dat_odmit", Now());
            w.WriteEndElement();
            if (o.Fik != null)
            {
                w.WriteStartElement("eet", "Potvrzeni", Ns.Eet);
                w.WriteAttributeString("fik", o.Fik);
                w.WriteAttributeString("test", "true");
                w.WriteEndElement();
            }
            else
            {
                w.WriteStartElement("eet", "Chyba", Ns.Eet);
                w.WriteAttributeString("kod", o.Kod!.Value.ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("test", "true");
                w.WriteString(o.ChybaText);
                w.WriteEndElement();
            }
            foreach (var (kod, text) in o.Warnings)
            {
                w.WriteStartElement("eet", "Varovani", Ns.Eet);
                w.WriteAttributeString("kod_varov", kod.ToString(CultureInfo.InvariantCulture));
                w.WriteString(text);
                w.WriteEndElement();
            }
            w.WriteEndDocument();
        }
        var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        doc.LoadXml(sw.ToString());
        var security = (XmlElement)doc.GetElementsByTagName("Security", Ns.Wsse)[0]!;
        security.AppendChild(Sign(doc, bodyId, tokenId));
        return doc.OuterXml;
    }

    /// <summary>Builds the Signature over the element with wsu:Id=bodyId, its key named by the security token.</summary>
    static XmlElement Sign(XmlDocument doc, string bodyId, string tokenId)
    {
        using var key = signCert.GetRSAPrivateKey()!;
        var sx = new IdSignedXml(doc) { SigningKey = key };
        sx.SignedInfo!.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        sx.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
        var reference = new Reference("#" + bodyId) { DigestMethod = SignedXml.XmlDsigSHA256Url };
        reference.AddTransform(new XmlDsigExcC14NTransform());
        sx.AddReference(reference);
        var str = doc.CreateElement("wsse", "SecurityTokenReference", Ns.Wsse);
        var r = (XmlElement)str.AppendChild(doc.CreateElement("wsse", "Reference", Ns.Wsse))!;
        r.SetAttribute("URI", "#" + tokenId);
        r.SetAttribute("ValueType", Ns.X509v3);
        sx.KeyInfo = new KeyInfo();
        sx.KeyInfo.AddClause(new KeyInfoNode(str));
        sx.ComputeSignature();
        return (XmlElement)doc.ImportNode(sx.GetXml(), true);
    }
}
