/*
 * Builds a signed sales record, sends it through a generated SOAP proxy and keeps the parsed reply
 * on the instance for the caller to read afterwards. Callers set the identity, certificate and
 * amount properties, or call SetT_ and VynulDane for the amounts, and then call Trzba or one of
 * its shorter forms. Trzba puts the values into header and data objects and calls Crypto, which
 * loads the certificate on first use or after it changes and computes the _pkp and _bkp codes. The
 * reply then fills the result fields and properties. The request XML text and the response-trust
 * flag are static, so every instance shares them.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;

namespace GARMERIA
{
    /// <summary>
    /// Each instance holds the settings and the last result of one sender, and each call to Trzba
    /// overwrites that result.
    /// </summary>
    public class EET
    {
        // Verze knihovny EET.dll
        private String _version;

        // Verze EET pro komunikační proceduru
        private String _eetVer;

        // Pole pro uložení parametrů odesílaného dokladu
        private Int32 _IDProvoz;
        private String _idpokl;
        /// <summary>
        /// Sent as the header's overeni value, and also used as its Specified flag, so false leaves
        /// the element out of the request.
        /// </summary>
        private Boolean _Overeni;
        private Int32 _Rezim;
        /// <summary>
        /// Timeout in milliseconds for the proxy; the TimeOut setter keeps it at 2000 or more.
        /// </summary>
        private Int32 _TimeOut;
        private String _DIC;            // DIČ poplatníka
        private String _DICzast;        // DIČ zástupce poplatníka
        private String _CertCesta;
        private String _CertHeslo;
        private String _EETin;
        private String _EETout;
        /// <summary>
        /// Receive time of the last accepted reply, and default(DateTimeOffset) after any failure
        /// or rejection.
        /// </summary>
        private DateTimeOffset _EEToutOff;
        private DateTimeOffset _EETinOff;
        private String _FIK;
        /// <summary>
        /// The pipe-joined text that Crypto signs; it is rebuilt on every Trzba call.
        /// </summary>
        private String _PKPPlain;
        private String _Varovani;
        private String _Duvera;
        /// <summary>
        /// The SHA-1 of the signature as 40 hex digits in five groups of 8, or empty after a failed
        /// Crypto.
        /// </summary>
        private String _bkp;
        /// <summary>
        /// The RSA/SHA-256 signature of _PKPPlain in Base64.
        /// </summary>
        private String _pkp;
        private String _UUID;
        /// <summary>
        /// Base64 of the whole certificate, filled by InitCertificate.
        /// </summary>
        private String _certb64;

        private WebReference.EETService eetSer;
        /// <summary>
        /// Passed by ref to the proxy, which puts the reply body in it; Trzba casts it to the
        /// confirmation or error type depending on the header.
        /// </summary>
        private Object Objekt;

        // Pole, kam bude uložená odpověď ze serveru EET
        private WebReference.OdpovedHlavickaType _oHL;
        /// <summary>
        /// Set only after an accepted reply and null otherwise; _oCH is the reverse, set only after
        /// a rejection.
        /// </summary>
        private WebReference.OdpovedPotvrzeniType _oPol;
        private WebReference.OdpovedChybaType _oCH;
        private String _ChText;
        /// <summary>
        /// Warnings from the last reply, or null after a local failure or a timeout.
        /// </summary>
        private WebReference.OdpovedVarovaniType[] _oVar;

        // Pole pro uložení údajů z převzatého dokladu
        private String _Zakl_DPH0;
        private String _Zakl_DPH1;
        private String _DPH1;
        private String _Zakl_DPH2;
        private String _DPH2;
        private String _Zakl_DPH3;
        private String _DPH3;
        private String _Pou_DPH1;
        private String _Pou_DPH2;
        private String _Pou_DPH3;
        private String _Cest_DPH;
        private String _Urc_Cerp;
        private String _Cerp_Zuct;

        // Parametry pro odesílání a kontrolu OK = 0
        private RSACryptoServiceProvider _rsa256;
        private SHA1CryptoServiceProvider _sha1Obj;
        /// <summary>
        /// When true, the next Crypto call reloads the certificate; it starts true and is set true
        /// again whenever CertSb or CertHeslo is assigned.
        /// </summary>
        private Boolean _PoprCrypto;
        /// <summary>
        /// 0 means accepted, -1 a timeout, -2 a communication error and -3 a signing error; any
        /// other value is the error code returned by the server.
        /// </summary>
        private Int32 _Vysl; // Výsledek odeslaného souboru do EET serveru

        public String Ver
        {
            get { return this._version; }
        }

        public String EETVer
        {
            get { return this._eetVer; }
        }

        public Int32 Vysl
        {
            get { return this._Vysl; }
        }

        public String UUID
        {
            get { return this._UUID; }
        }

        public String BKP
        {
            get { return this._bkp; }
        }

        public String PKP
        {
            get { return this._pkp; }
        }

        public String PubKey
        {
            // Loads the certificate only if no Base64 value has been stored yet, so after CertSb
            // changes this still returns the previous certificate until Crypto reloads it.
            get { if (this._certb64 == null) InitCertificate(); return this._certb64; }
        }

        public WebReference.OdpovedHlavickaType oHlav
        {
            get { return this._oHL; }
        }

        public WebReference.OdpovedChybaType oChyba
        {
            get { return this._oCH; }
        }

        public WebReference.OdpovedVarovaniType[] oVar
        {
            get { return this._oVar; }
        }

        public String Chyba_Text
        {
            get { return this._ChText; }
        }

        public WebReference.OdpovedPotvrzeniType oPolo
        {
            get { return this._oPol; }
        }

        public Int32 TimeOut
        {
            get { return this._TimeOut; }
            // Values below 2000 are raised to it: 500 becomes 2000, while 8000 stays 8000. The
            // value also goes straight to the proxy.
            set
            {
                this._TimeOut = Math.Max(2000, value);
                this.eetSer.Timeout = this._TimeOut;
            }
        }

        public String DIC
        {
            get { return this._DIC; }
            set { this._DIC = value; }
        }

        public String DICZast
        {
            get { return this._DICzast; }
            set { this._DICzast = value; }
        }

        public String CertSb
        {
            get { return this._CertCesta; }
            // Assigning a path, or the password below, makes the next Crypto call reload the key.
            set { this._CertCesta = value; this._PoprCrypto = true; }
        }

        public String CertHeslo
        {
            get { return this._CertHeslo; }
            set { this._CertHeslo = value; this._PoprCrypto = true; }
        }

        public String IDProvoz
        {
            get { return this._IDProvoz.ToString(); }
            // Convert.ToInt32 turns null into 0 and throws FormatException on non-numeric text.
            set { this._IDProvoz = Convert.ToInt32(value); }
        }

        public String IDPokl
        {
            get { return this._idpokl; }
            set { this._idpokl = value; }
        }

        public Int32 Rezim
        {
            get { return this._Rezim; }
            set { this._Rezim = value; }
        }

        public Boolean Overeni
        {
            get { return this._Overeni; }
            set { this._Overeni = value; }
        }

        public String EETin
        {
            get { return this._EETin; }
        }

        public String EETout
        {
            get { return this._EETout; }
        }

        public String EEToutOff
        {
            // Gives the ISO-style time with its offset, such as a "+01:00" suffix; the default
            // value is printed when no reply was accepted.
            get { return this._EEToutOff.ToString("yyyy-MM-ddTHH:mm:sszzz"); }
        }

        public String EETinOff
        {
            get { return this._EETinOff.ToString("yyyy-MM-ddTHH:mm:sszzz"); }
        }

        public String PKPPlain
        {
            get { return this._PKPPlain; }
        }

        public String FIK
        {
            get { return this._FIK; }
        }

        public Decimal T_Zakl_DPH0
        {
            // Reads and writes one of the stored amount strings; Trzba_kr and Trzba_kr_string pass
            // these stored values to Trzba.
            get { return Convert.ToDecimal(this._Zakl_DPH0); }
            set { this._Zakl_DPH0 = Convert.ToString(value); }
        }

        public Decimal T_Zakl_DPH1
        {
            get { return Convert.ToDecimal(this._Zakl_DPH1); }
            set { this._Zakl_DPH1 = Convert.ToString(value); }
        }

        public Decimal T_Zakl_DPH2
        {
            get { return Convert.ToDecimal(this._Zakl_DPH2); }
            set { this._Zakl_DPH2 = Convert.ToString(value); }
        }

        public Decimal T_Zakl_DPH3
        {
            get { return Convert.ToDecimal(this._Zakl_DPH3); }
            set { this._Zakl_DPH3 = Convert.ToString(value); }
        }

        public Decimal T_DPH1
        {
            get { return Convert.ToDecimal(this._DPH1); }
            set { this._DPH1 = Convert.ToString(value); }
        }

        public Decimal T_DPH2
        {
            get { return Convert.ToDecimal(this._DPH2); }
            set { this._DPH2 = Convert.ToString(value); }
        }

        public Decimal T_DPH3
        {
            get { return Convert.ToDecimal(this._DPH3); }
            set { this._DPH3 = Convert.ToString(value); }
        }

        public Decimal T_Pou_DPH1
        {
            get { return Convert.ToDecimal(this._Pou_DPH1); }
            set { this._Pou_DPH1 = Convert.ToString(value); }
        }

        public Decimal T_Pou_DPH2
        {
            get { return Convert.ToDecimal(this._Pou_DPH2); }
            set { this._Pou_DPH2 = Convert.ToString(value); }
        }

        public Decimal T_Pou_DPH3
        {
            get { return Convert.ToDecimal(this._Pou_DPH3); }
            set { this._Pou_DPH3 = Convert.ToString(value); }
        }

        public Decimal T_Cest_DPH
        {
            get { return Convert.ToDecimal(this._Cest_DPH); }
            set { this._Cest_DPH = Convert.ToString(value); }
        }

        public Decimal T_Urc_Cerp
        {
            get { return Convert.ToDecimal(this._Urc_Cerp); }
            set { this._Urc_Cerp = Convert.ToString(value); }
        }

        public Decimal T_Cerp_Zuct
        {
            get { return Convert.ToDecimal(this._Cerp_Zuct); }
            set { this._Cerp_Zuct = Convert.ToString(value); }
        }

        public String SetURL
        {
            get { return this.eetSer.Url; }
            set { this.eetSer.Url = value; }
        }

        /// <summary>
        /// Static text, so every instance reads and writes the same value; Zprava returns it too.
        /// </summary>
        private static String _XML = "";
        public static String SOAPXML
        {
            get { return EET._XML; }
            set { EET._XML = value; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        static private X509Certificate2 _SoapCertificate;
        static public X509Certificate2 SoapCertificate { get => _SoapCertificate; set => _SoapCertificate = value; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        static private Boolean _SoapResponseTrusted;
        static public Boolean SoapResponseTrusted { get => _SoapResponseTrusted; set => _SoapResponseTrusted = value; }
        /// <summary>
        /// Trzba reads this static flag when a reply comes and turns it into "Ano" or "Ne" for the
        /// summary.
        /// </summary>
        public Boolean ResponseTrusted { get { return SoapResponseTrusted; } }

        public String Zprava
        {
            get { return EET._XML; }
        }

        /// <summary>
        /// Sets defaults: establishment 1, 5000 ms timeout, empty identifiers and zero amounts. The
        /// certificate is not loaded here; Crypto loads it on first use.
        /// </summary>
        public EET()
        {
            this._version = "ver. 7.00 (c) 2016 GARMERIA";
            this._eetVer = "3.1";

            this._IDProvoz = 1;
            this._idpokl = "";
            this._Overeni = false;
            this._Rezim = 0;
            this._TimeOut = 5000;
            this._DIC = "";
            this._DICzast = "";
            this._EETin = "";
            this._EETout = "";
            this._FIK = "";
            this._PKPPlain = "";
            this._Varovani = "";
            this._Duvera = "";
            this._bkp = "";
            this._pkp = "";

            this.eetSer = new WebReference.EETService();
            this.Objekt = new Object();

            this._Zakl_DPH0 = Convert.ToString(0);
            this._Zakl_DPH1 = Convert.ToString(0);
            this._DPH1 = Convert.ToString(0);
            this._Zakl_DPH2 = Convert.ToString(0);
            this._DPH2 = Convert.ToString(0);
            this._Zakl_DPH3 = Convert.ToString(0);
            this._DPH3 = Convert.ToString(0);
            this._Pou_DPH1 = Convert.ToString(0);
            this._Pou_DPH2 = Convert.ToString(0);
            this._Pou_DPH3 = Convert.ToString(0);
            this._Cest_DPH = Convert.ToString(0);
            this._Urc_Cerp = Convert.ToString(0);
            this._Cerp_Zuct = Convert.ToString(0);

            // Starts as an empty key provider; InitCertificate imports the real private key into
            // it before any signing.
            this._rsa256 = new RSACryptoServiceProvider();
            this._sha1Obj = new SHA1CryptoServiceProvider();
            this._PoprCrypto = true;
            this._Vysl = 0;

            // The proxy gets the same default timeout, since only the TimeOut setter would
            // otherwise pass it on.
            this.eetSer.Timeout = this._TimeOut;
            this._oVar = null;

            // Protokol TLS 1.2 na odeslání soap zprávy
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The version text gets a prefix and a suffix, so Ver returns more than the string
            // assigned above.
            _version = "EET.dll (7+) " + _version;
            _version = _version + " - Full";
        }

        /// <summary>
        /// Loads the certificate file with its password, keeps its Base64 form, copies the private
        /// key into _rsa256 and gives the certificate to the proxy. It throws
        /// InvalidOperationException when the path is empty or the password is null; an empty
        /// password is allowed.
        /// </summary>
        private void InitCertificate()
        {
            if (String.IsNullOrEmpty(this._CertCesta) || this._CertHeslo == null)
                throw new InvalidOperationException("Certificate path or password is not set.");
            // Exportable is needed because the next step exports the private key parameters, which
            // fails on a key that can't be exported.
            X509Certificate2 certificate = new X509Certificate2(_CertCesta, _CertHeslo, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            this._certb64 = Convert.ToBase64String(certificate.RawData);
            // The cast requires the key to be an RSACryptoServiceProvider; any other key type
            // throws InvalidCastException.
            RSACryptoServiceProvider k = (RSACryptoServiceProvider)certificate.PrivateKey;
            this._rsa256.ImportParameters(k.ExportParameters(true));
            this.eetSer.SigningCertificate = certificate;
            // Cleared only after every step succeeds, so a failed load is tried again on the next
            // Crypto call.
            this._PoprCrypto = false;
        }

        /// <summary>
        /// Signs lData in UTF-8 with RSA and SHA-256 into _pkp, then hashes the signature bytes
        /// with SHA-1 into _bkp. It returns "0" on success; otherwise it returns the exception
        /// message with CRLF removed and clears both codes, so certificate errors reach the caller
        /// as text and are not thrown.
        /// </summary>
        public String Crypto(String lData)
        {
            String Crypto1;

            try
            {
                // Reloads the key only on first use or after the path or password changes.
                if (this._PoprCrypto)
                    InitCertificate();

                byte[] signature;
                byte[] esData = Encoding.UTF8.GetBytes(lData);
                //Provedení podpisu textu
                signature = this._rsa256.SignData(esData, "SHA256");
                // The signature is kept as raw bytes for the hash below, because _bkp is the hash
                // of the signature bytes and not of the Base64 text.
                this._pkp = Convert.ToBase64String(signature);      // Jako PoU se bere podpis v Base64

                //Provedení SHA-1 hash podpisu PKP
                byte[] hashDataBarev;
                // SHA-1 gives 20 bytes, which become 40 lowercase hex digits, exactly enough for
                // the five Substring(…, 8) groups.
                hashDataBarev = this._sha1Obj.ComputeHash(signature);

                String hashDataHexa = "";
                // Each byte becomes two digits through "x2", so byte 10 gives "0a"; the grouping
                // below then reads like "aaaaaaaa-bbbbbbbb-cccccccc-dddddddd-eeeeeeee".
                foreach (byte bajt in hashDataBarev)
                    hashDataHexa = hashDataHexa + bajt.ToString("x2");

                // Rozdělí hash do řetězce v čitelném formátu v 5 skupinách hex čísel
                this._bkp = hashDataHexa.Substring(0, 8) + "-" +
                            hashDataHexa.Substring(8, 8) + "-" +
                            hashDataHexa.Substring(16, 8) + "-" +
                            hashDataHexa.Substring(24, 8) + "-" +
                            hashDataHexa.Substring(32, 8);
            }
            catch (Exception e)
            {
                // Clearing both codes means a failed call never leaves the previous record's codes
                // in place.
                this._bkp = "";
                this._pkp = "";
                Crypto1 = e.Message.Replace("\r\n", "");
                return Crypto1;
            }
            Crypto1 = "0";
            return Crypto1;
        }

        /// <summary>
        /// Sets a public instance property by name, ignoring case, from a decimal text in invariant
        /// culture (a "." decimal point). It returns 0 on success and -1 if the name matches
        /// nothing (the null lookup throws inside the try), if the property is not decimal (for
        /// example DIC), or if the text fails to parse.
        /// </summary>
        public Int32 SetT_(String Prop, String Hodnota)
        {
            Int32 SetT_1;
            var type = this.GetType();
            var propGetter = type.GetProperty(Prop,
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.IgnoreCase);

            SetT_1 = 0;

            try
            {
                // Only the decimal T_ properties accept this value; a string property rejects the
                // boxed decimal and the catch turns that into -1.
                propGetter.SetValue(this, decimal.Parse(Hodnota, System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                SetT_1 = -1;
            }
            return SetT_1;
        }

        /// <summary>
        /// Sets every stored amount back to zero; call it between records, otherwise Trzba_kr sends
        /// the previous record's amounts again.
        /// </summary>
        public void VynulDane()
        {
            this._Zakl_DPH0 = Convert.ToString(0);
            this._Zakl_DPH1 = Convert.ToString(0);
            this._DPH1 = Convert.ToString(0);
            this._Zakl_DPH2 = Convert.ToString(0);
            this._DPH2 = Convert.ToString(0);
            this._Zakl_DPH3 = Convert.ToString(0);
            this._DPH3 = Convert.ToString(0);
            this._Pou_DPH1 = Convert.ToString(0);
            this._Pou_DPH2 = Convert.ToString(0);
            this._Pou_DPH3 = Convert.ToString(0);
            this._Cest_DPH = Convert.ToString(0);
            this._Urc_Cerp = Convert.ToString(0);
            this._Cerp_Zuct = Convert.ToString(0);
        }

        /// <summary>
        /// Counts the warnings of the last reply; it is 0 when there are none or the last call
        /// failed before a reply.
        /// </summary>
        public Int32 VarovaniLen()
        {
            if (this._oVar == null)
                return 0;
            else
                return this._oVar.Length;
        }

        /// <summary>
        /// Returns 0 when there are no warnings and -1 for an index outside 0..Length-1; otherwise
        /// it returns the warning's code.
        /// </summary>
        public int VarovaniKod(int I)
        {
            if (this._oVar == null)
                return 0;
            else if(I< 0 | I>= this._oVar.Length)
                return -1;
            else
                return this._oVar[I].kod_varov;
        }

        /// <summary>
        /// Returns only the first text element of the chosen warning, an empty string when there
        /// are no warnings, and a fixed message for a bad index.
        /// </summary>
        public String VarovaniText(int I)
        {
            if (this._oVar == null)
                return "";
            else if (I < 0 | I >= this._oVar.Length)
                return "Dll: Index pole mimo rozsah.";
            else
                return this._oVar[I].Text[0].ToString();
        }

        /// <summary>
        /// Sends a record using the amounts stored through the T_ properties or SetT_, with only
        /// the total passed directly.
        /// </summary>
        public String Trzba_kr(String luuid, Boolean prvni, String CisDokl, String DatDokl, String DatPosl, Decimal Celkem)
        {
            return Trzba(luuid, prvni, CisDokl, DatDokl, DatPosl, Celkem, Convert.ToDecimal(this._Zakl_DPH0), Convert.ToDecimal(this._Zakl_DPH1), Convert.ToDecimal(this._DPH1), Convert.ToDecimal(this._Zakl_DPH2), Convert.ToDecimal(this._DPH2), Convert.ToDecimal(this._Zakl_DPH3), Convert.ToDecimal(this._DPH3), Convert.ToDecimal(this._Pou_DPH1), Convert.ToDecimal(this._Pou_DPH2), Convert.ToDecimal(this._Pou_DPH3), Convert.ToDecimal(this._Cest_DPH), Convert.ToDecimal(this._Urc_Cerp), Convert.ToDecimal(this._Cerp_Zuct));
        }

        /// <summary>
        /// The same as Trzba_kr, but the total arrives as text and is parsed in invariant culture,
        /// so "1234.50" is read as 1234.5. Text that can't be parsed throws FormatException.
        /// </summary>
        public String Trzba_kr_string(String luuid, Boolean prvni, String CisDokl, String DatDokl, String DatPosl, String Celkem)
        {
            return Trzba(luuid, prvni, CisDokl, DatDokl, DatPosl, decimal.Parse(Celkem, System.Globalization.CultureInfo.InvariantCulture), Convert.ToDecimal(this._Zakl_DPH0), Convert.ToDecimal(this._Zakl_DPH1), Convert.ToDecimal(this._DPH1), Convert.ToDecimal(this._Zakl_DPH2), Convert.ToDecimal(this._DPH2), Convert.ToDecimal(this._Zakl_DPH3), Convert.ToDecimal(this._DPH3), Convert.ToDecimal(this._Pou_DPH1), Convert.ToDecimal(this._Pou_DPH2), Convert.ToDecimal(this._Pou_DPH3), Convert.ToDecimal(this._Cest_DPH), Convert.ToDecimal(this._Urc_Cerp), Convert.ToDecimal(this._Cerp_Zuct));
        }

        /// <summary>
        /// Builds the header, data and code objects, signs the record, sends it, and then sorts the
        /// outcome into signing error, communication error, timeout, rejection or acceptance. Each
        /// case fills the result fields and sets _Vysl. It returns a one-line summary of the FIK,
        /// the error text, the warnings and the trust flag. Only WebException is caught here, so
        /// other exceptions from the proxy reach the caller.
        /// </summary>
        public String Trzba(String luuid, Boolean prvni, String CisDokl, String DatDokl, String DatPosl, Decimal Celkem,
            Decimal lZakl_DPH0, Decimal lZakl_DPH1, Decimal lDPH1, Decimal lZakl_DPH2, Decimal lDPH2,
            Decimal lZakl_DPH3, Decimal lDPH3, Decimal lPou_DPH1, Decimal lPou_DPH2, Decimal lPou_DPH3,
            Decimal lCest_DPH, Decimal lUrc_Cerp, Decimal lCerp_Zuct)
        {
            
            WebReference.TrzbaHlavickaType Hlavicka = new WebReference.TrzbaHlavickaType();
            WebReference.TrzbaDataType Data = new WebReference.TrzbaDataType();
            WebReference.TrzbaKontrolniKodyType KontrolniKody = new WebReference.TrzbaKontrolniKodyType();
            GARMERIA.WebReference.OdpovedVarovaniType[] oVar = null;

            // An empty or null sale date means the current local time. It is formatted and parsed
            // again so that both paths go through the same conversion.
            var DatDokld = Convert.ToDateTime(DatDokl == "" || DatDokl == null ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") : DatDokl);

            var DatsekDokl = ((DateTimeOffset)DatDokld);
            Boolean lTimeOut = false;
            int lPoSoap = 0;
            string r;
            string lPKP;

            // luuid must not be null because Trim is called on it; blank text after trimming gets
            // a new GUID, which UUID then reports.
            luuid = luuid.Trim();
            if (luuid == "") luuid = System.Guid.NewGuid().ToString();
            this._UUID = luuid;

            Hlavicka.prvni_zaslani = prvni;
            Hlavicka.uuid_zpravy = luuid;
            Hlavicka.dat_odesl = Convert.ToDateTime(DatPosl == "" || DatPosl == null ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") : DatPosl);
            this._EETin = Convert.ToString(Hlavicka.dat_odesl);
            this._EETinOff = ((DateTimeOffset)Hlavicka.dat_odesl);
            Hlavicka.overeni = this.Overeni;
            // overeniSpecified copies the flag, so the element is sent only when Overeni is true.
            Hlavicka.overeniSpecified = this.Overeni;

            Data.id_provoz = Convert.ToInt32(IDProvoz);
            Data.id_pokl = this._idpokl;
            Data.dic_popl = this._DIC;
            // An empty representative DIC is passed as null instead of "".
            Data.dic_poverujiciho = Convert.ToString(String.IsNullOrEmpty(this._DICzast) ? null : this._DICzast);
            Data.porad_cis = CisDokl;
            Data.dat_trzby = DatDokld;
            Data.rezim = this._Rezim;
            // Every amount is written with two decimals and a "." point whatever the current
            // culture, so 1234.5 becomes "1234.50" and -3 becomes "-3.00".
            Data.celk_trzba = Celkem.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.zakl_dan1 = lZakl_DPH1.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.zakl_dan2 = lZakl_DPH2.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.zakl_dan3 = lZakl_DPH3.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.zakl_nepodl_dph = lZakl_DPH0.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.dan1 = lDPH1.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.dan2 = lDPH2.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.dan3 = lDPH3.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.pouzit_zboz1 = lPou_DPH1.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.pouzit_zboz2 = lPou_DPH2.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.pouzit_zboz3 = lPou_DPH3.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.cest_sluz = lCest_DPH.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.urceno_cerp_zuct = lUrc_Cerp.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            Data.cerp_zuct = lCerp_Zuct.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim();
            // Each optional amount is sent only when it is nonzero; the total and the identifiers
            // are always sent.
            Data.zakl_dan1Specified = (lZakl_DPH1 != 0);
            Data.dan3Specified = (lDPH3 != 0);
            Data.dan2Specified = (lDPH2 != 0);
            Data.dan1Specified = (lDPH1 != 0);
            Data.zakl_dan2Specified = (lZakl_DPH2 != 0);
            Data.zakl_dan3Specified = (lZakl_DPH3 != 0);
            Data.zakl_nepodl_dphSpecified = (lZakl_DPH0 != 0);
            Data.pouzit_zboz1Specified = (lPou_DPH1 != 0);
            Data.pouzit_zboz2Specified = (lPou_DPH2 != 0);
            Data.cest_sluzSpecified = (lCest_DPH != 0);
            Data.pouzit_zboz3Specified = (lPou_DPH3 != 0);
            Data.urceno_cerp_zuctSpecified = (lUrc_Cerp != 0);
            Data.cerp_zuctSpecified = (lCerp_Zuct != 0);

            //PKP: DIČ|identifikátor provozovny|identifikátor pokladního zařízení|číslo účtenky|datum a čas uskutečnění tržby|celková tržba
            this._PKPPlain = this._DIC + "|" + this.IDProvoz + "|" + this._idpokl + "|" + CisDokl + "|" + DatsekDokl.ToString("yyyy-MM-ddTHH:mm:sszzz") + "|" + (Celkem.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).Trim());
            // The signed text joins DIC, establishment, register, receipt number, sale time and
            // total with "|". For example, establishment 1, register "P1", receipt "7" and total
            // 100 give a text with the parts "|1|P1|7|" in the middle and "|100.00" at the end, so
            // it must match the values sent in Data exactly.
            r = this.Crypto(this.PKPPlain);
            // A signing failure skips the network call entirely and carries the error message in r
            // to the branch below.
            if (r != "0")
            {
                lPoSoap = 1;
            }
            else
            {
                KontrolniKody.bkp = new WebReference.BkpElementType();
                KontrolniKody.pkp = new WebReference.PkpElementType();
                KontrolniKody.pkp.Text = new String[] { this._pkp };
                KontrolniKody.bkp.Text = new String[] { this._bkp };

                try
                {
                    // On success the proxy returns the reply header and fills Objekt and oVar
                    // through ref.
                    this._oHL = this.eetSer.OdeslaniTrzby(Hlavicka, Data, KontrolniKody, ref this.Objekt, ref oVar);
                }
                catch (WebException ex)
                {
                    {
                        // Timeout and RequestCanceled count as a timeout; any other network status
                        // is a communication error, with the message kept in _ChText.
                        var withBlock = ex;
                        // Timeout
                        if (withBlock.Status == WebExceptionStatus.Timeout ||
                            withBlock.Status == WebExceptionStatus.RequestCanceled)
                        {
                            lTimeOut = true;
                        }
                        else
                        {
                            lPoSoap = 2;
                            this._ChText = "Communication error: " + withBlock.Message;
                        }
                    }
                }
            }

            // The local failure flags are tested before _oHL because _oHL is not updated when the
            // call fails and may still hold the previous reply or null.
            if (lPoSoap == 1)
            {
                // Chyba podpisu dané elektronické zprávy
                this._oPol = null;
                this._oCH = null;
                this._oVar = null;
                this._Varovani = "";
                this._FIK = "";
                this._Duvera = "";
                this._EETout = "";
                this._EEToutOff = default(DateTimeOffset);
                this._Vysl = -3;
                this._ChText = r;
            }
            else if (lPoSoap == 2)
            {
                // Chyba soap komunikace
                this._oPol = null;
                this._oCH = null;
                this._oVar = null;
                this._Varovani = "";
                this._FIK = "";
                this._Duvera = "";
                // _ChText keeps the "Communication error" text set in the catch block.
                this._EETout = "";this._EEToutOff = default(DateTimeOffset);
                this._Vysl = -2;
            }
            else if (lTimeOut)
            {
                // SOAP Vypršel časový limit
                this._oPol = null;
                this._oCH = null;
                this._oVar = null;
                this._ChText = "Timeout";
                this._Varovani = "";
                this._FIK = "";
                this._Duvera = "";
                this._EETout = "";
                this._EEToutOff = default(DateTimeOffset);
                this._Vysl = -1;
            }
            else if (this._oHL.dat_odmitSpecified)
            {
                // Zachycen odmítnutí či chybná zpráva
                this._oCH = (WebReference.OdpovedChybaType)this.Objekt;
                this._oPol = null;
                this._ChText = this._oCH.Text[0];
                this._FIK = "";
                this._Duvera = Convert.ToString(SoapResponseTrusted == true ? "Ano" : "Ne");
                this._EETout = "";
                this._EEToutOff = default(DateTimeOffset);
                // The server's error code becomes the result, so Vysl is the server code here and
                // not one of the local negative values.
                this._Vysl = this._oCH.kod;
                this._oVar = oVar;
                this._Varovani = "";
                // The warning texts are joined with ", "; for two warnings "A" and "B" the result
                // is "A, B".
                if (this._oVar != null)
                    for (int X = 0; X < this._oVar.Length; X++)
                        this._Varovani = this._Varovani + (this._Varovani.Length > 0 ? ", " : "") + this._oVar[X].Text[0].ToString();
            }
            else
            {
                // OK přijato
                this._oPol = (WebReference.OdpovedPotvrzeniType)this.Objekt;
                this._oCH = null;
                this._oVar = oVar;
                this._FIK = this._oPol.fik;
                this._Duvera = Convert.ToString(SoapResponseTrusted == true ? "Ano" : "Ne");
                // The receive time from the reply header is kept both as an offset value and as
                // text for EEToutOff and EETout.
                this._EEToutOff =  this._oHL.dat_prij;
                this._EETout = Convert.ToString(this._oHL.dat_prij);
                this._Varovani = "";
                if (this._oVar != null)
                    for (int X = 0; X < this._oVar.Length; X++)
                        this._Varovani = this._Varovani + (this._Varovani.Length > 0 ? ", ": "") + this._oVar[X].Text[0].ToString();
                this._ChText = "";
                this._Vysl = 0;
            }

            // Every outcome ends here, so the summary always has four fields, with empty text for
            // parts that don't apply; a local failure gives an empty FIK and an empty trust value.
            lPKP = String.Format("FIK: {0}, Chyba: {1}, Varování: {2}, Důvěryhodnost: {3}",
                                 this._FIK, this._ChText, this._Varovani, this._Duvera);
            return lPKP;
        }
    }
}
