/*
 * Drives the library's HttpRequestCreator against openssl s_server and the local EET service. It
 * checks TLS 1.3 handshakes with several key-share groups and certificates, a key update the
 * server asks for, refusal of a TLS 1.2-only server and of bad certificates, the caller's override
 * of the certificate check, and how an HTTP error status is reported. Every request goes through
 * Get, which allows only the given versions (TLS 1.3 by default), lets a test adjust the creator,
 * and sends a request with a 20 s timeout.
 */
using System;
using System.IO;
using System.Net;
using Rebex.Net;
using Tests.Support;
using Xunit;

namespace Tests
{
    // The library's HTTPS client (HttpRequestCreator over the TLS 1.3 engine) against local TLS servers.
    public class TlsClientTests
    {
        private static WebResponse Get(string url, TlsVersion versions = TlsVersion.TLS13, Action<HttpRequestCreator> configure = null)
        {
            var creator = new HttpRequestCreator();
            creator.Settings.SslAllowedVersions = versions;
            configure?.Invoke(creator);
            WebRequest request = creator.Create(new Uri(url));
            request.Timeout = 20000;
            return request.GetResponse();
        }

        private static string Body(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// -groups limits the server to one group, so each case forces that key share. With -www
        /// the reply page reports the negotiated protocol and cipher.
        /// </summary>
        [Theory]
        [InlineData("tls", "X25519")]
        [InlineData("tls", "P-256")]
        [InlineData("tls-ec", "P-384")]
        public void Tls13_connects_with_the_key_share_and_server_key(string certificate, string group)
        {
            using (var server = new OpensslServer(certificate, "-tls1_3 -groups " + group))
            {
                string page = Body(Get($"https://localhost:{server.Port}/"));
                Assert.Contains("TLSv1.3, Cipher is TLS_AES_", page);
            }
        }

        [Fact]
        public void A_key_update_that_the_server_asks_for_is_answered_and_the_response_read()
        {
            using (var server = new OpensslServer("tls", "-tls1_3", www: false))
            {
                // The request runs on a task because the test drives the server's side by hand
                // meanwhile.
                var page = System.Threading.Tasks.Task.Run(() => Body(Get($"https://localhost:{server.Port}/")));
                // The test waits for the request line, then "K" makes the server ask for a key
                // update before the response is written. The sleeps give the client time to handle
                // each step.
                server.WaitFor("GET / ");
                server.Send("K\n");
                System.Threading.Thread.Sleep(500);
                server.Send("HTTP/1.0 200 OK\r\nContent-Length: 5\r\n\r\nhello");
                System.Threading.Thread.Sleep(500);
                // "Q" ends the server; page.Result then blocks until the client task has finished.
                server.Send("Q\n");
                Assert.Equal("hello", page.Result);
            }
        }

        [Fact]
        public void A_server_of_tls12_alone_is_refused()
        {
            // The server allows only TLS 1.2 and the client only TLS 1.3, so no version is shared
            // and the handshake fails as ConnectFailure.
            using (var server = new OpensslServer("tls", "-tls1_2"))
            {
                var error = Assert.Throws<WebException>(() => Get($"https://localhost:{server.Port}/"));
                Assert.Equal(WebExceptionStatus.ConnectFailure, error.Status);
            }
        }

        /// <summary>
        /// The cases are a certificate from another CA, a host name the certificate does not match,
        /// and an expired certificate.
        /// </summary>
        [Theory]
        [InlineData("tls-rogue", "localhost")]
        [InlineData("tls", "127.0.0.1")]
        [InlineData("tls-expired", "localhost")]
        public void An_untrusted_wrong_or_expired_certificate_is_refused(string certificate, string host)
        {
            using (var server = new OpensslServer(certificate, "-tls1_3"))
            {
                var error = Assert.Throws<WebException>(() => Get($"https://{host}:{server.Port}/"));
                Assert.Equal(WebExceptionStatus.ConnectFailure, error.Status);
                // The library's own TLS error is kept as the inner exception.
                Assert.IsAssignableFrom<TlsException>(error.InnerException);
            }
        }

        [Fact]
        public void The_caller_may_accept_a_certificate_that_the_chain_check_refuses()
        {
            using (var server = new OpensslServer("tls-rogue", "-tls1_3"))
            {
                string url = $"https://localhost:{server.Port}/";
                string seen = null;
                // The ValidatingCertificate handler receives the host name and overrides the
                // refusal. SslAcceptAllCertificates does the same below without a handler.
                Body(Get(url, configure: creator => creator.ValidatingCertificate += (sender, e) =>
                {
                    seen = e.ServerName;
                    e.Result = TlsCertificateAcceptance.Accept;
                }));
                Assert.Equal("localhost", seen);
                Assert.Contains("TLSv1.3", Body(Get(url, configure: creator => creator.Settings.SslAcceptAllCertificates = true)));
            }
        }

        [Fact]
        public void An_http_error_status_is_a_protocol_error_with_the_response()
        {
            using (var service = new EetServiceHost())
            {
                // A plain GET on the SOAP endpoint is answered with 405. The library raises
                // ProtocolError and attaches the response, which can be cast to its HttpResponse.
                var error = Assert.Throws<WebException>(() => Get(service.Url));
                Assert.Equal(WebExceptionStatus.ProtocolError, error.Status);
                Assert.Equal(HttpStatusCode.MethodNotAllowed, ((HttpResponse)error.Response).StatusCode);
            }
        }
    }
}
