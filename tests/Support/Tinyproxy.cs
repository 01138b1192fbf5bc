/*
 * Runs tinyproxy in the foreground with a config generated in its own temp folder, inside a
 * private mount namespace whose /etc/hosts maps pg.eet.cz to loopback. It then waits about 5 s at
 * most for the port to accept connections. Log returns the proxy's log file, and Dispose kills the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests.Support
{
    // Debian's tinyproxy on a free port of this machine, CONNECT to 443 only, with Basic authentication; the service
    // host name resolves to this machine for it as for the submitter.
    public sealed class Tinyproxy : IDisposable
    {
        private readonly Process process;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "eet-proxy-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = EetServiceHost.FreePort();

        public Tinyproxy(string user, string password)
        {
            Directory.CreateDirectory(dir);
            string config = Path.Combine(dir, "tinyproxy.conf");
            // The proxy listens on loopback only, allows CONNECT only to port 443, logs at Connect
            // level so CONNECT lines appear, and requires Basic authentication with the given user
            // and password.
            File.WriteAllText(config, $"Port {Port}\nListen 127.0.0.1\nTimeout 60\nLogFile \"{Path.Combine(dir, "log")}\"\nLogLevel Connect\nMaxClients 10\nAllow 127.0.0.1\nConnectPort 443\nBasicAuth {user} {password}\n");
            string hosts = Path.Combine(dir, "hosts");
            File.WriteAllText(hosts, "127.0.0.1 localhost pg.eet.cz\n");
            // unshare --mount makes the bind-mounted hosts file visible only to this shell and
            // what it runs. exec lets tinyproxy take over the shell's process.
            process = Process.Start(new ProcessStartInfo("unshare", $"--mount sh -c \"mount --bind '{hosts}' /etc/hosts && exec tinyproxy -d -c '{config}'\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Makes 50 tries 100 ms apart. It does not throw if the proxy never listens; the tests
            // then fail later on.
            for (int i = 0; i < 50 && !IsListening(); i++)
                Thread.Sleep(100);
        }

        public string Log => File.ReadAllText(Path.Combine(dir, "log"));

        private bool IsListening()
        {
            try
            {
                // A completed TCP connect is taken as a sign that the proxy is ready.
                using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", Port))
                    return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
