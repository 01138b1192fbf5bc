/*
 * Submits a sales XML message to a SOAP service and saves the reply. It reads the message,
 * computes a signature code (PKP) and a hash code derived from it (BKP) from six pipe-joined
 * fields, fills these, timestamps and a message UUID into the XML, signs it with XmlSigner, POSTs
 * it and writes the response to an output file. Main reads the arguments and an optional
 * Config.txt into static fields, sets up a Rebex HttpRequestCreator and loads the certificate. It
 * then calls ZpracujEET once, or, while auto.mat exists, for every file in an input directory.
 * Errors are written as XmlErrConst with its placeholders filled.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Xml;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Rebex.Net;
using Rebex;

namespace EetSubmitter
{
    /// <summary>
    /// All state lives in static fields shared by Main and the helpers; each processed file
    /// overwrites the same fields that the next file then reuses.
    /// </summary>
    internal static class EetClient
    {
        /// <summary>
        /// Static field initializers run in text order, so this must stay above XmlInfo, whose
        /// initializer concatenates it into the help text.
        /// </summary>
        public static string _version = "8.9 (c) 2019 GARMERIA";

        /// <summary>
        /// Both hold results of the last ZpracujEET call (the RSA signature and the UTF-8 bytes of
        /// lData); they are typed as object, so every use casts back to byte[].
        /// </summary>
        public static object SignatureBytes;
        public static object bData;

        /// <summary>
        /// Base64 of the loaded certificate's raw DER bytes, set in Main right after the
        /// certificate is opened.
        /// </summary>
        public static string _certb64;

        /// <summary>
        /// Loaded once in Main from CertCesta and CertHeslo and passed to XmlSigner.SignXml for
        /// every message.
        /// </summary>
        public static X509Certificate2 cert;

        public static WebProxy _Proxy = null;
        /// <summary>
        /// Recomputed for each message in ZpracujEET and also substituted into XmlErr, so an error
        /// reply written after that point still carries both codes.
        /// </summary>
        public static string Bkp = "";
        public static string Pkp = "";
        /// <summary>
        /// Replaced by a fresh GUID for each processed file in the polling loop and filled into an
        /// empty uuid_zpravy attribute.
        /// </summary>
        public static string MessageUuid = "";

        /// <summary>
        /// Request timeout in milliseconds, applied to WebRequest.Timeout; the TIMEOUT key in
        /// Config.txt can override the 5000 default.
        /// </summary>
        public static int _TimeOut = 5000;

        public static string _ProxyStr = "";
        public static string _ProxyUser = "";
        public static string _ProxyPwd = "";
        /// <summary>
        /// Set by the CREDENTIALS key; when true the proxy uses NTLM instead of the
        /// PROXYUSER/PROXYPWD pair.
        /// </summary>
        public static bool _DefCred = false;

        /// <summary>
        /// Receives a copy of the certificate's private key parameters in Main; ZpracujEET signs
        /// with it using SHA256 to produce the PKP.
        /// </summary>
        public static RSACryptoServiceProvider Rsa256Provider = new RSACryptoServiceProvider();
        public static X509Certificate2 EmptyCertificate = new X509Certificate2();
        /// <summary>
        /// Hashes the PKP signature bytes; the 20-byte result becomes the BKP.
        /// </summary>
        public static SHA1CryptoServiceProvider sha1Obj = new SHA1CryptoServiceProvider();

        /// <summary>
        /// Evaluated once at class initialization from the working directory; it selects directory
        /// polling mode, and the polling loop checks the file again after each pass to know when to
        /// stop.
        /// </summary>
        public static bool Automat = File.Exists("auto.mat");

        /// <summary>
        /// Pipe-joined plain text that the PKP is signed over; the value "-" means it must be read
        /// from the input XML by GetPKPPlain.
        /// </summary>
        public static string lData = null;

        /// <summary>
        /// Set at the start of each ZpracujEET call and used both for the empty date attributes and
        /// as the fallback value for dat_trzby.
        /// </summary>
        public static string CurrentTimestamp = "";
        public static string CertCesta;
        public static string CertHeslo;
        /// <summary>
        /// Output file path; in polling mode it is rebuilt from UloXmlD and the input file name for
        /// each file.
        /// </summary>
        public static string UloXml;
        public static string XMLVstup;
        /// <summary>
        /// Enabled when Test.on exists; only then does TestTisk write trace lines to Test.txt.
        /// </summary>
        public static bool _test = false;

        public static string ServiceUrl;
        public static string UloZprava;
        /// <summary>
        /// The D-suffixed fields hold polling-mode directories, always ending with a directory
        /// separator so a file name can be appended directly.
        /// </summary>
        public static string UloXmlD;
        public static string XMLVstupD;
        public static string UloZpravaD;
        public static System.Net.WebRequest request;
        /// <summary>
        /// Rebex request factory; its proxy and log writer are configured before Register is
        /// called, and it is not used before that.
        /// </summary>
        private static HttpRequestCreator creator;

        public static string XmlErr = "";
        /// <summary>
        /// Error reply template with *err*, *bkp* and *pkp* placeholders; since Replace consumes a
        /// placeholder, XmlErr is reset from this template before each message.
        /// </summary>
        public static string XmlErrConst = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Odpoved>\r\n  <Zprava Id=\"1\">*err*</Zprava>\r\n  <KontrolniKody>\r\n    <bkp>*bkp*</bkp>\r\n    <pkp>*pkp*</pkp>\r\n  </KontrolniKody>\r\n</Odpoved>";
        /// <summary>
        /// Help text written to Výstup.xml when too few arguments are given; held as object, so
        /// Main edits it through late-bound calls.
        /// </summary>
        public static object XmlInfo = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Info>\r\n  <Verze>BPMFX " + EetClient._version + "</Verze>\r\n    <Vzor>\r\n         BPMFX.exe   PKPplain   Certifikat   Heslo   Vstupni.xml   Vystupni.xml   URL_sluzby   Zprava.xml (nepovinne)\r\n    </Vzor>\r\n    <Bat>\r\n        BPMFX.exe   CZ00000019|273|/5546/RO24|0/6460/ZQ42|2016-09-19T190637+01:00|34113.00   C:\\eet\\EET_CA1_Playground-CZ00000019.p12   eet   C:\\eet\\vstup.xml   C:\\eet\\vystup.xml   https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3\r\n    </Bat>\r\n    <Bat>\r\n        BPMFX.exe   -   C:\\eetEET_CA1_Playground-CZ00000019.p12   eet   C:\\eet\\vstup.xml   C:\\eet\\vystup.xml   https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3\r\n    </Bat>\r\n    <PKPplain>\r\n        dic_popl | id_provoz | id_pokl | porad_cis | dat_trzby | celk_trzba\r\n    </PKPplain>\r\n    <Vzor>\r\n         BPMFX.exe   -   Certifikat   Heslo   Vstup_dir   Vystup_dir   URL_sluzby   Zprava_dir (nepovinne)\r\n    </Vzor>\r\n    \r\n</Info>";

        /// <summary>
        /// LineIn is the input XML as it is being filled in; LineOut is the signed XML that is sent
        /// and optionally copied.
        /// </summary>
        public static string LineIn;
        public static string LineOut;

        /// <summary>
        /// Main checks the arguments, reads the configuration, loads the key and then processes one
        /// file or polls a directory; every failure ends up as an error XML file rather than an
        /// exit code.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // XmlInfo is typed as object, so String.Replace is called through late binding to
            // change the product name shown in the help text.
            EetClient.XmlInfo = NewLateBinding.LateGet(EetClient.XmlInfo, (Type)null, "Replace", new object[2]
            {
        (object) "BPMFX",
        (object) "VALTATRAXdemo"
                    }, (string[])null, (Type[])null, (bool[])null);
            EetClient.XmlInfo = NewLateBinding.LateGet(EetClient.XmlInfo, (Type)null, "Replace", new object[2]
            {
        (object) "BPMFX",
        (object) "VALTATRA"
                    }, (string[])null, (Type[])null, (bool[])null);
            EetClient.creator = new HttpRequestCreator();
            // Restricts the Rebex HTTPS layer to TLS 1.3 only.
            EetClient.creator.Settings.SslAllowedVersions = TlsVersion.TLS13;
            // The mere presence of log.on in the working directory turns on Rebex communication
            // logging to log.txt.
            bool flag = File.Exists("log.on");
            if (flag)
            {
                EetClient.creator.LogWriter = (ILogWriter)new FileLogWriter("log.txt");
                EetClient.LogXP("WebRequest factory.");
            }
            // With fewer than six arguments nothing is sent; only the help text is written to
            // Výstup.xml.
            bool delResource1 = args.Length < 6;
            if (delResource1)
            {
                string Kam = "Výstup.xml";
                string Retez = Conversions.ToString(EetClient.XmlInfo);
                EetClient.Vystup(ref Kam, ref Retez);
                EetClient.XmlInfo = Retez;
            }
            else
            {
                EetClient._test = File.Exists("Test.on");
                // Argument order: PKP plain text (or "-"), certificate path, password, input path,
                // output path; any Config.txt entries read below override these.
                EetClient.lData = args[0];
                EetClient.CertCesta = args[1];
                EetClient.CertHeslo = args[2];
                EetClient.XMLVstup = args[3];
                EetClient.UloXml = args[4];
                // The service address is fixed here regardless of the arguments.
                EetClient.ServiceUrl = "https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3";
                EetClient.UloZprava = "";
                EetClient.UloZpravaD = "";
                // A seventh argument gives the path where a copy of the signed outgoing message is
                // saved.
                bool flag1 = args.Length == 7;
                if (flag1)
                {
                    EetClient.UloZprava = args[6];
                }
                // Config.txt holds KEY=value lines read in the system default ANSI encoding; keys
                // are matched case-insensitively through ToUpper.
                bool flag2 = File.Exists("Config.txt");
                if (flag2)
                {
                    EetClient.TestTisk(" Načteni Config.txt");
                    StreamReader streamReader = new StreamReader("Config.txt", Encoding.Default);
                    string str = streamReader.ReadLine();
                    while (str != null)
                    {
                        // For "TIMEOUT=8000", num is 7 and Right takes 12-7-1 = 4 characters,
                        // giving "8000"; a line with no '=' or starting with '=' is reported as
                        // unknown.
                        int num = str.IndexOf("=");
                        EetClient.TestTisk(" Config.txt: " + (num > 0 ? Strings.Left(str, num) : str));
                        if (num > 0)
                        {
                            string Expression = Strings.Left(str, num).ToUpper();
                            switch (Expression)
                            {
                                case "TIMEOUT":
                                    // Conversion.Val reads the leading number, so "8000ms" gives
                                    // 8000 and a non-numeric value gives 0; the checked cast
                                    // throws OverflowException beyond the int range.
                                    EetClient._TimeOut = checked((int)Math.Round(Conversion.Val(Strings.Right(str, str.Length - num - 1))));
                                    EetClient.TestTisk(" Nastavení TimeOut na " + Strings.Right(str, checked(str.Length - num - 1)));
                                    break;
                                // The proxy is configured as soon as this line is read, using
                                // whatever user, password and CREDENTIALS setting earlier lines
                                // already set; later lines update it through their own cases.
                                case "PROXYURL":
                                    EetClient._ProxyStr = Strings.Right(str, checked(str.Length - num - 1));
                                    if (!string.IsNullOrEmpty(EetClient._ProxyStr))
                                    {
                                        EetClient.creator.Proxy.Host = EetClient._ProxyStr;
                                        EetClient.creator.Proxy.ProxyType = ProxyType.HttpConnect;
                                        if (EetClient._DefCred)
                                            EetClient.creator.Proxy.AuthenticationMethod = ProxyAuthentication.Ntlm;
                                        else
                                        {
                                            EetClient.creator.Proxy.Password = EetClient._ProxyPwd;
                                            EetClient.creator.Proxy.UserName = EetClient._ProxyUser;
                                        }
                                    }
                                    EetClient.TestTisk(" Nastavení proxy URI na " + Strings.Right(str, checked(str.Length - num - 1)));
                                    break;
                                // Switching to NTLM after PROXYUSER or PROXYPWD lines leaves the
                                // user name and password already copied to the proxy in place.
                                case "CREDENTIALS":
                                    EetClient._DefCred = true;
                                    if (!string.IsNullOrEmpty(EetClient._ProxyStr))
                                        EetClient.creator.Proxy.AuthenticationMethod = ProxyAuthentication.Ntlm;
                                    EetClient.TestTisk(" Nastavení Credentials na Default");
                                    break;
                                case "PROXYUSER":
                                    EetClient._ProxyUser = Strings.Right(str, checked(str.Length - num - 1));
                                    // Copied to the proxy only once a proxy host is known and NTLM
                                    // is not selected; otherwise it is kept for a later PROXYURL
                                    // line.
                                    if (!string.IsNullOrEmpty(EetClient._ProxyStr) && !EetClient._DefCred)
                                        EetClient.creator.Proxy.UserName = EetClient._ProxyUser;
                                    EetClient.TestTisk(" Nastavení proxy uživatel na " + Strings.Right(str, checked(str.Length - num - 1)));
                                    break;
                                case "PROXYPWD":
                                    EetClient._ProxyPwd = Strings.Right(str, checked(str.Length - num - 1));
                                    if (!string.IsNullOrEmpty(EetClient._ProxyStr) && !EetClient._DefCred)
                                        EetClient.creator.Proxy.Password = EetClient._ProxyPwd;
                                    EetClient.TestTisk(" Nastavení proxy heslo na ***");
                                    break;
                                case "CERTPATH":
                                    EetClient.CertCesta = Strings.Right(str, checked(str.Length - num - 1));
                                    EetClient.TestTisk(" Nastavení cesty k certifikátu na " + Strings.Right(str, checked(str.Length - num - 1)));
                                    break;
                                case "CERTPWD":
                                    EetClient.CertHeslo = Strings.Right(str, checked(str.Length - num - 1));
                                    EetClient.TestTisk(" Nastavení hesla k certifikátu na ***");
                                    break;
                                case "IN":
                                    EetClient.XMLVstup = Strings.Right(str, checked(str.Length - num - 1));
                                    EetClient.TestTisk(" Nastavení vstupního souboru/adresáře na " + Strings.Right(str, checked(str.Length - num - 1)));
                                    break;
                                case "OUT":
                                    EetClient.UloXml = Strings.Right(str, checked(str.Length - num - 1));
                                    EetClient.TestTisk(" Nastavení výstupního souboru/adresáře na " + Strings.Right(str, checked(str.Length - num - 1)));
                                    break;
                                case "COPY":
                                    EetClient.UloZprava = Strings.Right(str, checked(str.Length - num - 1));
                                    EetClient.TestTisk(" Nastavení souboru/adresáře pro kopii na " + Strings.Right(str, checked(str.Length - num - 1)));
                                    break;
                                case "URL":
                                    break;
                                default:
                                    EetClient.TestTisk(" Neznámý parametr. ");
                                    break;
                            }
                        }
                        else
                            EetClient.TestTisk(" Neznámý parametr. ");
                        str = streamReader.ReadLine();
                    }

                    streamReader.Close();
                }
                // Polling mode expects directories, so it fails if any path is an existing file;
                // single mode expects files, so it fails if any path is an existing directory.
                bool delResource0 = EetClient.Automat && (File.Exists(EetClient.XMLVstup) || File.Exists(EetClient.UloXml) || (!string.IsNullOrEmpty(EetClient.UloZprava) && File.Exists(EetClient.UloZprava))) || !EetClient.Automat && (Directory.Exists(EetClient.XMLVstup) || Directory.Exists(EetClient.UloXml) || (!string.IsNullOrEmpty(EetClient.UloZprava) && Directory.Exists(EetClient.UloZprava)));
                if (delResource0)
                {
                    EetClient.XmlErr = EetClient.XmlErrConst.Replace("*err*", "Chyba v parametrech soubor/cesta");
                    string Kam = "Výstup.xml";
                    EetClient.Vystup(ref Kam, ref EetClient.XmlErr);
                }
                else
                {
                    EetClient.TestTisk(" Kontrola parametrů OK.");
                    // In polling mode each path becomes a directory that is created if missing and
                    // stored with a trailing separator, e.g. "C:\in" becomes "C:\in\"; the file
                    // fields are cleared until a file is picked.
                    if (EetClient.Automat)
                    {
                        // Forces the PKP plain text to be read from each input file instead of
                        // from the argument.
                        EetClient.lData = "-";
                        if (!Directory.Exists(EetClient.XMLVstup))
                        {
                            EetClient.TestTisk(" Vytváření adresáře " + EetClient.XMLVstup);
                            Directory.CreateDirectory(EetClient.XMLVstup);
                            EetClient.TestTisk(" Vytvoření vstupního adresáře.");
                        }
                        EetClient.XMLVstupD = Conversions.ToString(Operators.AddObject((object)EetClient.XMLVstup, Interaction.IIf(!EetClient.XMLVstup.EndsWith(Path.DirectorySeparatorChar.ToString()), (object)Path.DirectorySeparatorChar.ToString(), (object)"")));
                        EetClient.XMLVstup = "";
                        if (!Directory.Exists(EetClient.UloXml))
                        {
                            EetClient.TestTisk(" Vytváření adresáře " + EetClient.UloXml);
                            Directory.CreateDirectory(EetClient.UloXml);
                            EetClient.TestTisk(" Vytvoření výstupního adresáře.");
                        }
                        EetClient.UloXmlD = Conversions.ToString(Operators.AddObject((object)EetClient.UloXml, Interaction.IIf(!EetClient.UloXml.EndsWith(Path.DirectorySeparatorChar.ToString()), (object)Path.DirectorySeparatorChar.ToString(), (object)"")));
                        EetClient.UloXml = "";
                        if (!string.IsNullOrEmpty(EetClient.UloZprava))
                        {
                            if (!Directory.Exists(EetClient.UloZprava))
                            {
                                EetClient.TestTisk(" Vytváření adresáře " + EetClient.UloZprava);
                                Directory.CreateDirectory(EetClient.UloZprava);
                                EetClient.TestTisk(" Vytvoření adresáře pro kopie zpráv.");
                            }
                            EetClient.UloZpravaD = Conversions.ToString(Operators.AddObject((object)EetClient.UloZprava, Interaction.IIf(!EetClient.UloZprava.EndsWith(Path.DirectorySeparatorChar.ToString()), (object)Path.DirectorySeparatorChar.ToString(), (object)"")));
                            EetClient.UloZprava = "";
                        }
                    }
                    try
                    {
                        EetClient.TestTisk(" Načítání Https knihovny.");
                        // Registers the Rebex creator with WebRequest, so the WebRequest.Create
                        // call in ZpracujEET uses the Rebex HTTPS layer and its proxy settings.
                        EetClient.creator.Register();
                        EetClient.TestTisk(" Knihovna načtena.");
                        // Reset so the catch blocks below have the template with all placeholders
                        // to fill.
                        EetClient.XmlErr = EetClient.XmlErrConst;
                        EetClient.TestTisk(" Načítání CryptoServiceProvider.");
                        // Exportable is needed for ExportParameters(true) below; the cast to
                        // RSACryptoServiceProvider throws if the key is not of that type.
                        EetClient.cert = new X509Certificate2(EetClient.CertCesta, EetClient.CertHeslo, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                        EetClient._certb64 = Convert.ToBase64String(EetClient.cert.RawData);
                        RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)EetClient.cert.PrivateKey;
                        // The private key parameters are copied into Rsa256Provider, and
                        // ZpracujEET signs with that provider instead of the certificate's own key
                        // object.
                        EetClient.Rsa256Provider.ImportParameters(privateKey.ExportParameters(true));
                        EetClient.TestTisk(" Načtení CryptoServiceProvider.");
                        EetClient.MessageUuid = Guid.NewGuid().ToString();
                        if (EetClient.Automat)
                        {
                            EetClient.TestTisk(" Režim Automat.");
                            while (true)
                            {
                                // Each pass lists the files present at that moment; a file's
                                // output and copy names mirror its input name in the other
                                // directories.
                                string[] files = Directory.GetFiles(EetClient.XMLVstupD);
                                foreach (string path in files)
                                {
                                    // Each file gets a fresh error template and a fresh UUID, so
                                    // codes and errors from the previous file do not leak into it.
                                    EetClient.XmlErr = EetClient.XmlErrConst;
                                    EetClient.MessageUuid = Guid.NewGuid().ToString();
                                    string str;
                                    str = path;
                                    EetClient.TestTisk(" Zpracování souboru " + str);
                                    str = Path.GetFileName(str);
                                    EetClient.UloXml = EetClient.UloXmlD + str;
                                    EetClient.XMLVstup = EetClient.XMLVstupD + str;
                                    if (!string.IsNullOrEmpty(EetClient.UloZpravaD))
                                        EetClient.UloZprava = EetClient.UloZpravaD + str;
                                    EetClient.lData = "-";
                                    try
                                    {
                                        EetClient.TestTisk(" Volání procedury ZPracujEET.");
                                        EetClient.ZpracujEET();
                                        // The input is deleted only after the response has been
                                        // saved; on failure it is deleted too, so a failing file
                                        // is not retried on the next pass.
                                        File.Delete(EetClient.XMLVstup);
                                        EetClient.TestTisk(" Odstranění vstupního souboru.");
                                    }
                                    catch (Exception ex)
                                    {
                                        ProjectData.SetProjectError(ex);
                                        Exception exception = ex;
                                        string Kam = EetClient.UloXml;
                                        // The exception message is stripped of line breaks and
                                        // diacritics before being placed into the error XML in the
                                        // file's own output path.
                                        string Retez = EetClient.XmlErr.Replace("*err*", EetClient.RemoveAsc(exception.Message.ToString().Replace("\r\n", "")));
                                        EetClient.Vystup(ref Kam, ref Retez);
                                        try
                                        {
                                            File.Delete(EetClient.XMLVstup);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        ProjectData.ClearProjectError();
                                    }
                                }
                                // Polling stops once auto.mat is removed; otherwise the directory
                                // is scanned again after 250 ms.
                                if (!System.IO.File.Exists("auto.mat"))
                                    break;
                                Thread.Sleep(250);
                            }
                            return;
                        }
                        else
                        {
                            EetClient.TestTisk(" Jenorázová zpracování souboru " + EetClient.XMLVstup);
                            EetClient.ZpracujEET();
                        }
                        return;
                    }
                    catch (WebException ex)
                    {
                        ProjectData.SetProjectError((Exception)ex);
                        WebException webException = ex;
                        if (webException.Status == WebExceptionStatus.Timeout || webException.Status == WebExceptionStatus.RequestCanceled)
                        {
                            EetClient.XmlErr = EetClient.XmlErr.Replace("*err*", "TimeOut");
                            EetClient.Vystup(ref EetClient.UloXml, ref EetClient.XmlErr);
                        }
                        else
                        {
                            EetClient.XmlErr = EetClient.XmlErr.Replace("*err*", "Communication Error: " + EetClient.RemoveAsc(webException.Message.ToString().Replace("\r\n", "")));
                            EetClient.Vystup(ref EetClient.UloXml, ref EetClient.XmlErr);
                        }
                        ProjectData.ClearProjectError();
                        return;
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        Exception exception = ex;
                        EetClient.XmlErr = EetClient.XmlErr.Replace("*err*", EetClient.RemoveAsc(exception.Message.ToString().Replace("\r\n", "")));
                        // In polling mode UloXml is still empty before the first file, so setup
                        // errors fall back to Výstup.xml.
                        string Kam = Conversions.ToString(Interaction.IIf(string.IsNullOrEmpty(EetClient.UloXml), (object)"Výstup.xml", (object)EetClient.UloXml));
                        EetClient.Vystup(ref Kam, ref EetClient.XmlErr);
                        ProjectData.ClearProjectError();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds, signs, optionally copies, sends and stores one message, using the paths, key and
        /// template that Main prepared; every exception is left to the caller.
        /// </summary>
        private static void ZpracujEET()
        {
            EetClient.TestTisk(" Načtení vstupního souboru.");
            EetClient.LineIn = File.ReadAllText(EetClient.XMLVstup);
            // Taken before GetPKPPlain, which uses it when dat_trzby is empty; "zzz" gives an
            // offset such as "+01:00".
            EetClient.CurrentTimestamp = DateAndTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            if (Operators.CompareString(EetClient.lData, "-", false) == 0)
            {
                EetClient.lData = EetClient.GetPKPPlain(EetClient.XMLVstup);
                EetClient.TestTisk(" Zpracování PKPPlain.");
            }
            // PKP is the Base64 of the RSA-SHA256 signature over the UTF-8 bytes of the
            // pipe-joined fields.
            EetClient.bData = global::System.Text.Encoding.UTF8.GetBytes(EetClient.lData);
            EetClient.SignatureBytes = EetClient.Rsa256Provider.SignData((byte[])EetClient.bData, "SHA256");
            EetClient.Pkp = Convert.ToBase64String((byte[])EetClient.SignatureBytes);
            EetClient.TestTisk(" Výpočet PKP.");
            // BKP is the SHA-1 of the signature bytes: 20 bytes give 40 lowercase hex characters,
            // split into five groups of eight joined by dashes.
            byte[] numArray = EetClient.sha1Obj.ComputeHash((byte[])EetClient.SignatureBytes);
            string Right1 = "";
            byte[] buffer = numArray;
            int index = 0;
            while (index < buffer.Length)
            {
                byte num = buffer[index];
                Right1 = Right1 + num.ToString("x2");
                checked { ++index; }
            }
            EetClient.Bkp = Strings.Left(Right1, 8) + "-" + Right1.Substring(8, 8) + "-" + Right1.Substring(16, 8) + "-" + Right1.Substring(24, 8) + "-" + Right1.Substring(32, 8);
            EetClient.TestTisk(" Výpočet BKP.");
            // Plain text replacement: only attributes written exactly as empty, such as
            // dat_odesl="", and empty pkp/bkp elements are filled; values already present stay
            // unchanged.
            EetClient.LineIn = EetClient.LineIn.Replace("dat_odesl=\"\"", "dat_odesl=\"" + EetClient.CurrentTimestamp + "\"");
            EetClient.LineIn = EetClient.LineIn.Replace("dat_trzby=\"\"", "dat_trzby=\"" + EetClient.CurrentTimestamp + "\"");
            EetClient.LineIn = EetClient.LineIn.Replace("></pkp>", ">" + EetClient.Pkp + "</pkp>");
            EetClient.LineIn = EetClient.LineIn.Replace("></bkp>", ">" + EetClient.Bkp + "</bkp>");
            EetClient.LineIn = EetClient.LineIn.Replace("uuid_zpravy=\"\"", "uuid_zpravy=\"" + EetClient.MessageUuid + "\"");
            // Puts the codes into the error template so a later failure reply still reports them.
            EetClient.XmlErr = EetClient.XmlErr.Replace("*pkp*", EetClient.Pkp);
            EetClient.XmlErr = EetClient.XmlErr.Replace("*bkp*", EetClient.Bkp);
            EetClient.TestTisk(" Doplnění UUID, PKP, BKP, dat_trzby a dat_odesl.");
            // Signing must come after all substitutions, because any later change to the text
            // would break the signature.
            EetClient.LineOut = XmlSigner.SignXml(EetClient.LineIn, EetClient.cert);
            EetClient.TestTisk(" Vytvoření podpisu zprávy.");
            // The copy is the exact signed text that is sent, saved before the request so it
            // exists even if sending fails.
            if (Operators.CompareString(EetClient.UloZprava, "", false) != 0)
            {
                EetClient.Vystup(ref EetClient.UloZprava, ref EetClient.LineOut);
                EetClient.TestTisk(" Uložení odesílané zprávy.");
            }
            EetClient.request = System.Net.WebRequest.Create(EetClient.ServiceUrl);
            EetClient.request.Method = "POST";
            EetClient.request.Timeout = EetClient._TimeOut;
            EetClient.request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII text in
            // the message is measured correctly.
            byte[] bytes = Encoding.UTF8.GetBytes(EetClient.LineOut);
            EetClient.request.ContentType = "application/x-www-form-urlencoded";
            EetClient.request.ContentLength = (long)bytes.Length;
            Stream requestStream = EetClient.request.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();
            EetClient.TestTisk(" Odesláno.");
            // GetResponse throws WebException on timeout or an HTTP error status, which the caller
            // turns into an error XML.
            var _Response = EetClient.request.GetResponse();
            requestStream = _Response.GetResponseStream();
            StreamReader streamReader = new StreamReader(requestStream);
            string Retez = streamReader.ReadToEnd();
            streamReader.Close();
            _Response.Close();
            EetClient.TestTisk(" Odpověď.");
            EetClient.TestTisk(" Uložení odpovědi.");
            // The response body is saved as received, without parsing.
            EetClient.Vystup(ref EetClient.UloXml, ref Retez);
        }

        /// <summary>
        /// Decomposes the text into base letters and combining marks (FormD) and drops the marks,
        /// so "č" becomes "c"; characters with no decomposition are kept as they are.
        /// </summary>
        private static string RemoveAsc(string lStr)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string str = lStr.Normalize(global::System.Text.NormalizationForm.FormD);
            int index = 0;
            while (index <= checked(str.Length - 1))
            {
                char ch = str[index];
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(ch);
                checked { ++index; }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes text to a path; if that fails, the failure message is put into XmlErr and written
        /// to Výstup.xml, and a failure there is ignored.
        /// </summary>
        private static void Vystup(ref string Kam, ref string Retez)
        {
            try
            {
                File.WriteAllText(Kam, Retez);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Exception exception = ex;
                EetClient.XmlErr = EetClient.XmlErr.Replace("*err*", exception.Message);
                string Kam1 = "Výstup.xml";
                try
                {
                    File.WriteAllText(Kam1, EetClient.XmlErr);
                }
                catch (Exception)
                {
                }
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Appends a timestamped line to Test.txt in code page 1250 when Test.on was present at
        /// start; otherwise it does nothing.
        /// </summary>
        private static void TestTisk(object ltext)
        {
            if (!EetClient._test)
                return;
            File.AppendAllText("Test.txt", Conversions.ToString(Operators.AddObject(Operators.AddObject((object)DateAndTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff"), ltext), (object)"\r\n")), global::System.Text.Encoding.GetEncoding(1250));
        }

        /// <summary>
        /// Reads the six PKP fields from the attributes of the first Data element and joins them
        /// with pipes in a fixed order, whatever order the attributes appear in.
        /// </summary>
        private static string GetPKPPlain(string Zdroj)
        {
            string str1 = "";
            string str2 = "";
            string str3 = "";
            string str4 = "";
            string str5 = "";
            string str6 = "";
            int num = 0;
            XmlTextReader xmlTextReader = new XmlTextReader(Zdroj);
            // With no resolver, external entities and DTDs referenced by the input are not
            // fetched.
            xmlTextReader.XmlResolver = null;
            try
            {
                // If no Data element exists, the reader ends at the end of the file, the loop
                // exits on its first pass and the result is five pipes with empty fields.
                xmlTextReader.ReadToFollowing("Data");
                xmlTextReader.MoveToFirstAttribute();
                while (true)
                {
                    string Expression = xmlTextReader.Name;
                    if (Operators.CompareString(Expression, "dic_popl", false) == 0)
                    {
                        str1 = xmlTextReader.Value;
                        checked { ++num; }
                        EetClient.TestTisk(" PKPPlain - dic_popl.");
                    }
                    else if (Operators.CompareString(Expression, "id_provoz", false) == 0)
                    {
                        str2 = xmlTextReader.Value;
                        checked { ++num; }
                        EetClient.TestTisk(" PKPPlain - id_provoz.");
                    }
                    else if (Operators.CompareString(Expression, "id_pokl", false) == 0)
                    {
                        str3 = xmlTextReader.Value;
                        checked { ++num; }
                        EetClient.TestTisk(" PKPPlain - id_pokl.");
                    }
                    else if (Operators.CompareString(Expression, "porad_cis", false) == 0)
                    {
                        str4 = xmlTextReader.Value;
                        checked { ++num; }
                        EetClient.TestTisk(" PKPPlain - porad_cis.");
                    }
                    else if (Operators.CompareString(Expression, "dat_trzby", false) == 0)
                    {
                        str5 = xmlTextReader.Value;
                        if (string.IsNullOrEmpty(str5))
                        {
                            str5 = EetClient.CurrentTimestamp;
                        }
                        else
                        {
                            // A date shorter than 20 characters has no offset; it is parsed and
                            // rewritten with the local offset, and LineIn is changed to match so
                            // the sent date equals the signed one.
                            if (str5.Length < 20)
                            {
                                // Conversions.ToDate throws on text it cannot parse, which ends
                                // processing of this file.
                                DateTime dateTime = Conversions.ToDate(str5);
                                string str7 = str5;
                                str5 = dateTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
                                if (Operators.CompareString(str7, str5, false) != 0)
                                {
                                    EetClient.LineIn = EetClient.LineIn.Replace("dat_trzby=\"" + str7 + "\"", "dat_trzby=\"" + str5 + "\"");
                                    EetClient.TestTisk(" PKPPlain - dat_trzby.");
                                }
                            }
                        }
                        checked { ++num; }
                        EetClient.TestTisk(" PKPPlain - dat_trzby.");
                    }
                    else if (Operators.CompareString(Expression, "celk_trzba", false) == 0)
                    {
                        str6 = xmlTextReader.Value;
                        checked { ++num; }
                        EetClient.TestTisk(" PKPPlain - celk_trzba.");
                    }
                    // The loop stops when attributes run out or once six known fields have been
                    // counted; duplicates also count, and a missing field stays empty.
                    if (xmlTextReader.MoveToNextAttribute())
                    {
                        if (num >= 6)
                            break;
                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Exception exception = ex;
                ProjectData.ClearProjectError();
                // The reader is closed before the exception is rethrown to ZpracujEET's caller,
                // which writes the error XML.
                xmlTextReader.Close();
                throw;
            }
            xmlTextReader.Close();
            // Fixed order: dic_popl|id_provoz|id_pokl|porad_cis|dat_trzby|celk_trzba, the text the
            // PKP is signed over.
            return str1 + "|" + str2 + "|" + str3 + "|" + str4 + "|" + str5 + "|" + str6;
        }

        /// <summary>
        /// Writes a Debug entry to the Rebex log only when a log writer was attached because log.on
        /// exists.
        /// </summary>
        private static void LogXP(string message)
        {
            ILogWriter logWriter = EetClient.creator.LogWriter;
            if (logWriter == null)
                return;
            logWriter.Write(LogLevel.Debug, (Type)null, 0, "EET", message);
        }
    }
}
