/*
 * Runs the submitter end to end against a local EET SOAP service on port 443 and checks the answer
 * files it writes in each mode: one sale, a given PKP plain text, folder mode, Config.txt
 * overrides, an authenticating HTTP proxy, error output, and the log and trace files. A single
 * Service fixture starts the service once for the whole class. Each test gets a fresh Submitter,
 * so every run writes into its own empty temp folder. Parallel runs are switched off for the
 * assembly because every test binds or needs port 443, and the second class needs that port with
 * nothing serving on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tests.Support;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The submitter's jobs, run as `mono VALTATRA.exe …` against the EET stand-in on port 443.
    public class SubmitterTests : IClassFixture<SubmitterTests.Service>
    {
        /// <summary>
        /// xUnit creates this fixture before the first test of the class and disposes it after the
        /// last, so one service process serves all tests.
        /// </summary>
        public sealed class Service : IDisposable
        {
            /// <summary>
            /// The port is fixed at 443 because the submitter is given a URL on pg.eet.cz:443,
            /// which the Submitter helper's hosts file maps to loopback.
            /// </summary>
            public readonly EetServiceHost Host = new EetServiceHost(port: 443);
            public void Dispose() => Host.Dispose();
        }

        private const string Url = "https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3";
        /// <summary>
        /// xUnit constructs the test class anew for each test, so each test gets its own Submitter
        /// and working folder.
        /// </summary>
        private readonly Submitter run = new Submitter();

        /// <summary>
        /// The fixture is taken only so that xUnit builds it and keeps it alive; nothing is stored.
        /// </summary>
        public SubmitterTests(Service service)
        {
        }

        /// <summary>
        /// Builds the six positional arguments: PKP plain text ("-" by default), certificate file,
        /// password, input file, output file and service URL. A copy path, when given, is appended
        /// as a seventh argument.
        /// </summary>
        private string[] Args(string plain = "-", string password = Pki.Password, string copy = null)
        {
            var args = new[] { plain, Pki.Instance.TaxpayerP12, password, run.PathOf("in.xml"), run.PathOf("out.xml"), Url };
            return copy == null ? args : args.Concat(new[] { copy }).ToArray();
        }

        /// <summary>
        /// An accepted answer holds an Odpoved element and a fik made of lowercase hex groups of
        /// 8-4-4-4-12 digits followed by a two-digit hex suffix.
        /// </summary>
        private static void AssertFik(string answer)
        {
            Assert.Contains("Odpoved", answer);
            Assert.Matches("fik=\"[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}-[0-9a-f]{2}\"", answer);
        }

        [Fact]
        public void Without_arguments_writes_the_usage()
        {
            // With no arguments the usage info goes to Výstup.xml in the working folder, since
            // there is no output file argument to write to.
            run.Run();
            string info = run.Read("Výstup.xml");
            Assert.Contains("<Info>", info);
            Assert.Contains("VALTATRAXdemo.exe   PKPplain   Certifikat", info);
        }

        [Fact]
        public void Sends_one_message_and_saves_the_signed_copy()
        {
            // Sale() leaves uuid_zpravy, dat_odesl, dat_trzby, pkp and bkp empty, so these checks
            // show the program filled them before signing and sending.
            run.Write("in.xml", Submitter.Sale());
            run.Run(Args(copy: run.PathOf("copy.xml")));
            string answer = run.Read("out.xml");
            AssertFik(answer);
            Assert.DoesNotContain("Varovani", answer);
            string copy = run.Read("copy.xml");
            Assert.Contains("<SignatureValue>", copy);
            // An RSA-2048 signature is 256 bytes, which is 344 base64 characters, hence the floor
            // of 340. The BKP is five dash-separated groups of eight hex digits.
            Assert.Matches("<pkp [^>]*>[A-Za-z0-9+/=]{340,}</pkp>", copy);
            Assert.Matches("<bkp [^>]*>([0-9a-f]{8}-){4}[0-9a-f]{8}</bkp>", copy);
            Assert.DoesNotContain("uuid_zpravy=\"\"", copy);
        }

        [Fact]
        public void Signs_the_given_PKP_plain_text()
        {
            run.Write("in.xml", Submitter.Sale());
            // The given text joins the sale's DIC, premises, register, receipt number, time and
            // total with '|'. The program signs this text instead of building its own.
            run.Run(Args(plain: "CZ00000019|273|/5546/RO24|0/6460/ZQ42|2016-09-19T19:06:37+01:00|34113.00"));
            string answer = run.Read("out.xml");
            AssertFik(answer);
            // The message's dat_trzby is now, the given text says 2016: the service finds the PKP wrong.
            Assert.Contains("kod_varov=\"3\"", answer);
        }

        [Fact]
        public void Automat_processes_every_file_of_the_folder()
        {
            // Folder mode: "in", "out" and "copy" are folders relative to the working folder, and
            // the program is started without waiting so the test can watch them.
            Directory.CreateDirectory(run.PathOf("in"));
            File.WriteAllText(Path.Combine(run.PathOf("in"), "a.xml"), Submitter.Sale(porad: "1"));
            File.WriteAllText(Path.Combine(run.PathOf("in"), "b.xml"), Submitter.Sale(porad: "2"));
            // A sale that can't be read is answered with the error message and taken out of the folder, not sent.
            File.WriteAllText(Path.Combine(run.PathOf("in"), "c.xml"), Submitter.Sale(porad: "3").Replace("dat_trzby=\"\"", "dat_trzby=\"yesterday\""));
            // The program keeps working through the folder while auto.mat exists; deleting it at
            // the end is what lets the process exit.
            run.Write("auto.mat", "");
            using (Process process = run.Start("-", Pki.Instance.TaxpayerP12, Pki.Password, "in", "out", Url, "copy"))
            {
                // The test polls for up to 60 s until "out" holds three answers and "in" is empty.
                // It does not fail on timeout, so the assertions below report whatever is missing.
                var until = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < until && !(Directory.Exists(run.PathOf("out")) && Directory.GetFiles(run.PathOf("out")).Length == 3 && Directory.GetFiles(run.PathOf("in")).Length == 0))
                    Thread.Sleep(200);
                File.Delete(run.PathOf("auto.mat"));
                // The program must end within 10 s of auto.mat being removed.
                Assert.True(process.WaitForExit(10000));
            }
            AssertFik(File.ReadAllText(Path.Combine(run.PathOf("out"), "a.xml")));
            AssertFik(File.ReadAllText(Path.Combine(run.PathOf("out"), "b.xml")));
            // "copy" holds the signed message of each sent sale. c.xml was never sent, so it has
            // no copy.
            Assert.Contains("porad_cis=\"2\"", File.ReadAllText(Path.Combine(run.PathOf("copy"), "b.xml")));
            string unreadable = File.ReadAllText(Path.Combine(run.PathOf("out"), "c.xml"));
            Assert.Contains("<Zprava Id=\"1\">", unreadable);
            Assert.DoesNotContain("fik=", unreadable);
            Assert.False(File.Exists(Path.Combine(run.PathOf("copy"), "c.xml")));
            Assert.Empty(Directory.GetFiles(run.PathOf("in")));
        }

        [Fact]
        public void Config_overrides_the_arguments()
        {
            // Config.txt in the working folder takes precedence over the arguments. The arguments
            // name a missing certificate, a wrong password and a missing input, yet the run
            // succeeds, reading sale.xml and writing answer.xml.
            run.Write("sale.xml", Submitter.Sale());
            run.Write("Config.txt", $"URL=https://elsewhere/\r\nCERTPATH={Pki.Instance.TaxpayerP12}\r\nCERTPWD={Pki.Password}\r\nIN=sale.xml\r\nOUT=answer.xml\r\nTIMEOUT=20000\r\n");
            run.Run("-", "missing.p12", "wrong", "missing.xml", "out.xml", Url);
            AssertFik(run.Read("answer.xml"));
            // Proves that OUT from Config.txt replaced the output argument rather than being
            // written in addition to it.
            Assert.False(File.Exists(run.PathOf("out.xml")));
        }

        [Fact]
        public void Goes_through_an_http_proxy_with_user_and_password()
        {
            // The proxy requires Basic authentication, and its log records each CONNECT.
            using (var proxy = new Tinyproxy("eet", "secret"))
            {
                run.Write("in.xml", Submitter.Sale());
                run.Write("Config.txt", $"PROXYUSER=eet\r\nPROXYPWD=secret\r\nPROXYURL=127.0.0.1:{proxy.Port}\r\n");
                run.Run(Args());
                AssertFik(run.Read("out.xml"));
                Assert.Contains("CONNECT pg.eet.cz:443", proxy.Log);

                // The same settings are written in another key order to show that order inside
                // Config.txt does not matter.
                run.Write("Config.txt", $"PROXYURL=127.0.0.1:{proxy.Port}\r\nPROXYUSER=eet\r\nPROXYPWD=secret\r\n");
                run.Run(Args());
                AssertFik(run.Read("out.xml"));

                // With a wrong proxy password the answer becomes a Communication Error that
                // carries the proxy's 401 status instead of a fik.
                run.Write("Config.txt", $"PROXYUSER=eet\r\nPROXYPWD=wrong\r\nPROXYURL=127.0.0.1:{proxy.Port}\r\n");
                run.Run(Args());
                string refused = run.Read("out.xml");
                Assert.Contains("<Zprava Id=\"1\">Communication Error: ", refused);
                Assert.Contains("401", refused);

                // CREDENTIALS: NTLM with the user's default credentials goes through Windows SSPI, which Mono lacks.
                run.Write("Config.txt", $"CREDENTIALS=1\r\nPROXYURL=http://127.0.0.1:{proxy.Port}\r\n");
                run.Run(Args());
                // The failed native call surfaces in the answer file as its error text.
                Assert.Contains("secur32.dll", run.Read("out.xml"));
            }
        }

        [Fact]
        public void Errors_are_written_as_the_error_message()
        {
            run.Write("in.xml", Submitter.Sale());
            // A wrong certificate password still produces out.xml, with the error message in place
            // of a fik.
            run.Run(Args(password: "wrong"));
            string badPassword = run.Read("out.xml");
            Assert.Contains("<Zprava Id=\"1\">", badPassword);
            Assert.DoesNotContain("fik=", badPassword);

            Directory.CreateDirectory(run.PathOf("folder"));
            // A folder given as the input file without auto.mat is a parameter error, reported in
            // Výstup.xml rather than in out2.xml.
            run.Run("-", Pki.Instance.TaxpayerP12, Pki.Password, run.PathOf("folder"), run.PathOf("out2.xml"), Url);
            Assert.Contains("Chyba v parametrech soubor/cesta", run.Read("Výstup.xml"));
        }

        [Fact]
        public void Log_and_trace_files()
        {
            run.Write("in.xml", Submitter.Sale());
            // The files log.on and Test.on switch on log.txt and Test.txt respectively.
            run.Write("log.on", "");
            run.Write("Test.on", "");
            run.Run(Args());
            AssertFik(run.Read("out.xml"));
            string log = run.Read("log.txt");
            Assert.Contains("WebRequest factory.", log);
            Assert.Contains("TLS", log);
            Assert.Contains("TLS 1.3", log);
            // The trace is written in code page 1250, so it must be read with that encoding for
            // the Czech step names to match.
            string trace = File.ReadAllText(run.PathOf("Test.txt"), Encoding.GetEncoding(1250));
            Assert.Contains(" Výpočet PKP.", trace);
            Assert.Contains(" Uložení odpovědi.", trace);
        }
    }

    // The communication errors need port 443 without the stand-in.
    public class SubmitterCommunicationErrorTests
    {
        private const string Url = "https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3";

        [Fact]
        public void Nothing_listening_is_a_communication_error()
        {
            var run = new Submitter();
            run.Write("in.xml", Submitter.Sale());
            // No fixture runs here, so nothing listens on 443 and the connection fails. The answer
            // still carries the computed PKP, showing that signing happens before sending.
            run.Run("-", Pki.Instance.TaxpayerP12, Pki.Password, run.PathOf("in.xml"), run.PathOf("out.xml"), Url);
            string answer = run.Read("out.xml");
            Assert.Contains("<Zprava Id=\"1\">Communication Error: ", answer);
            Assert.Matches("<pkp>[A-Za-z0-9+/=]{340,}</pkp>", answer);
        }

        [Fact]
        public void A_silent_service_is_a_timeout()
        {
            // A listener that accepts TCP connections but never replies leaves the client waiting
            // in the handshake until its timeout.
            var silent = new TcpListener(IPAddress.Loopback, 443);
            silent.Start();
            try
            {
                var run = new Submitter();
                run.Write("in.xml", Submitter.Sale());
                // TIMEOUT is in milliseconds (2000 = 2 s). If the setting were ignored, Run would
                // wait up to its 60 s kill, breaking the 30 s bound below.
                run.Write("Config.txt", "TIMEOUT=2000\r\n");
                var watch = Stopwatch.StartNew();
                run.Run("-", Pki.Instance.TaxpayerP12, Pki.Password, run.PathOf("in.xml"), run.PathOf("out.xml"), Url);
                Assert.Contains("<Zprava Id=\"1\">TimeOut</Zprava>", run.Read("out.xml"));
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
            }
            finally
            {
                // Stopping in finally frees port 443 for the other tests even when an assertion
                // fails.
                silent.Stop();
            }
        }
    }
}
