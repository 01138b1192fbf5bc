/*
 * Builds the test certificates once per run, when the static Instance is first used, by running
 * make-certs.sh into a new temp folder with the DIC. It then points XDG_CONFIG_HOME at that
 * folder's config directory, so Mono processes started later see the trust store the script wrote.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Support
{
    // The test certificates, made once a run by stubs/EetService/make-certs.sh; its test CA is trusted by this
    // test run's Mono through the XDG_CONFIG_HOME that the script's cert-sync wrote to.
    public sealed class Pki
    {
        public const string Password = "eet";
        public const string Dic = "CZ00000019";
        public static readonly Pki Instance = new Pki();

        /// <summary>
        /// A new GUID each run keeps separate runs from sharing certificate folders.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "eet-pki-" + Guid.NewGuid().ToString("N"));
        public string TlsP12 => Path.Combine(Dir, "tls.p12");
        public string SignP12 => Path.Combine(Dir, "sign.p12");
        public string UntrustedSignP12 => Path.Combine(Dir, "rogue-sign.p12");
        public string TaxpayerP12 => Path.Combine(Dir, "taxpayer.p12");

        private Pki()
        {
            string script = Path.Combine(EetServiceHost.RepoRoot, "stubs", "EetService", "make-certs.sh");
            var start = new ProcessStartInfo("bash", $"\"{script}\" \"{Dir}\" {Dic}") { UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                // Stderr is read to the end before WaitForExit so a full pipe cannot stall the
                // script. A non-zero exit fails with the script's message.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("make-certs.sh: " + error);
            }
            // This sets the variable for the test process and for children it starts afterwards.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
        }
    }
}
