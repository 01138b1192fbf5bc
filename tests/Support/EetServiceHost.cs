/*
 * Starts the EET SOAP service as a dotnet child process using the TLS and signing certificates
 * from Pki, waits until it prints a line containing "listening", and kills it on Dispose. The port
 * is either the one asked for or a free loopback port. RepoRoot and FreePort are shared helpers
 * for the other support classes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Tests.Support
{
    // Starts the EET stand-in (stubs/EetService) on a free port of this machine and stops it on Dispose.
    public sealed class EetServiceHost : IDisposable
    {
        private readonly Process process;
        public readonly int Port;

        public EetServiceHost(string signP12 = null, int port = 0)
        {
            Pki pki = Pki.Instance;
            // A port of 0 means pick a free one; SubmitterTests passes 443.
            Port = port == 0 ? FreePort() : port;
            string dll = Path.Combine(RepoRoot, "stubs", "EetService", "bin", "Debug", "net10.0", "EetService.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --port {Port} --tls-cert \"{pki.TlsP12}\" --tls-password {Pki.Password} --sign-cert \"{signP12 ?? pki.SignP12}\" --sign-password {Pki.Password}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            process = Process.Start(start);
            // Reading stdout on a task lets the 60 s wait give up. Stdout ending without the line
            // also counts as a failed start.
            var ready = Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    if (line.Contains("listening"))
                        return true;
                return false;
            });
            if (!ready.Wait(TimeSpan.FromSeconds(60)) || !ready.Result)
                throw new InvalidOperationException("The EET stand-in did not start: " + process.StandardError.ReadToEnd());
            // Stdout keeps being drained afterwards so the child never blocks on a full pipe.
            Task.Run(() => process.StandardOutput.ReadToEnd());
        }

        public string Url => $"https://localhost:{Port}/eet/services/EETServiceSOAP/v3";

        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binary folder until it reaches a folder that contains
                // "stubs".
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose. The listener is stopped at once so the caller can bind
            // that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException if the process has already exited; that is
            // ignored.
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
