using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests.Support
{
    // `openssl s_server -www` on a free port of this machine with a certificate of Pki's folder (name.crt, name.key).
    public sealed class OpensslServer : IDisposable
    {
        private readonly Process process;
        public readonly int Port = EetServiceHost.FreePort();

        public OpensslServer(string certificate, string options)
        {
            string dir = Pki.Instance.Dir;
            process = Process.Start(new ProcessStartInfo("openssl", $"s_server -accept {Port} -cert {certificate}.crt -key {certificate}.key -www {options}")
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true
            });
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("ACCEPT"))
            {
            }
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
