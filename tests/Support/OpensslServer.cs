using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests.Support
{
    // `openssl s_server -www` on a free port of this machine with a certificate of Pki's folder (name.crt, name.key);
    // without -www the test answers through Send, where a line "K" makes the server ask for a key update and "Q" ends it.
    public sealed class OpensslServer : IDisposable
    {
        private readonly Process process;
        public readonly int Port = EetServiceHost.FreePort();

        public OpensslServer(string certificate, string options, bool www = true)
        {
            string dir = Pki.Instance.Dir;
            process = Process.Start(new ProcessStartInfo("openssl", $"s_server -accept {Port} -cert {certificate}.crt -key {certificate}.key {(www ? "-www" : "-ign_eof")} {options}")
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true
            });
            WaitFor("ACCEPT");
        }

        public void Send(string text)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text);
            process.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
            process.StandardInput.BaseStream.Flush();
        }

        public void WaitFor(string start)
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith(start))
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
