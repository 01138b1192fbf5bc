using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Tests.Support
{
    // Runs the submitter (mono VALTATRA.exe) as a user would, in a working folder of its own. Its fixed service
    // host name resolves to this machine for its process alone: a mount namespace with a hosts file of the test's.
    public sealed class Submitter
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "eet-run-" + Guid.NewGuid().ToString("N"));

        public Submitter()
        {
            Directory.CreateDirectory(Dir);
        }

        public static string Exe => Path.Combine(EetServiceHost.RepoRoot, "001_Rebex", "bin", "Debug", "net48", "VALTATRA.exe");

        public string PathOf(string name) => Path.Combine(Dir, name);

        public string Read(string name) => File.ReadAllText(PathOf(name));

        public void Write(string name, string text) => File.WriteAllText(PathOf(name), text);

        // A sale to send, with the fields that the submitter fills in left empty.
        public static string Sale(string dic = Pki.Dic, string porad = "0/6460/ZQ42") =>
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<Trzba xmlns=\"http://fs.mfcr.cz/eet/schema/v3\">" +
            "<Hlavicka uuid_zpravy=\"\" dat_odesl=\"\" prvni_zaslani=\"true\"/>" +
            $"<Data dic_popl=\"{dic}\" id_provoz=\"273\" id_pokl=\"/5546/RO24\" porad_cis=\"{porad}\" dat_trzby=\"\" celk_trzba=\"34113.00\" rezim=\"0\"/>" +
            "<KontrolniKody><pkp digest=\"SHA256\" cipher=\"RSA2048\" encoding=\"base64\"></pkp><bkp digest=\"SHA1\" encoding=\"base16\"></bkp></KontrolniKody>" +
            "</Trzba></soap:Body></soap:Envelope>";

        // Runs the program with these arguments; returns its exit code once it ends (or kills it after the timeout).
        public int Run(params string[] args) => Run(TimeSpan.FromSeconds(60), args);

        public int Run(TimeSpan timeout, params string[] args)
        {
            using (var process = Start(args))
            {
                if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    process.Kill();
                    process.WaitForExit();
                }
                return process.ExitCode;
            }
        }

        public Process Start(params string[] args)
        {
            string hosts = PathOf("hosts.test");
            File.WriteAllText(hosts, "127.0.0.1 localhost pg.eet.cz\n::1 localhost\n");
            var command = new StringBuilder($"mount --bind '{hosts}' /etc/hosts && exec mono '{Exe}'");
            foreach (string arg in args)
                command.Append(" '").Append(arg.Replace("'", "'\\''")).Append('\'');
            var start = new ProcessStartInfo("unshare", "--mount sh -c \"" + command.ToString().Replace("\"", "\\\"") + "\"")
            {
                WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Pki.Instance.Dir, "config");
            var process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }
    }
}
