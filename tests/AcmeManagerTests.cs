/*
 * Tests AcmeManager against the real machine: a full RunACME run with a worker that collects the
 * progress texts, rejection of a domain that contains a space, and creating and removing a port
 * binding for a name that has both an expired and a current certificate. Every test calls Stop or
 * removes its bindings and certificates in a finally block, so a failed assertion leaves nothing
 * behind for the next test.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using ArkServerConfig;
using Xunit;

namespace ArkTests
{
    public class AcmeManagerTests
    {
        [Fact]
        public void RunACME_ServesTheChallengeAndReportsTheValidation()
        {
            var texts = new List<string>();
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            // Without a UI synchronization context, ProgressChanged can be raised on pool threads
            // while the test reads the list, hence the lock on both sides.
            worker.ProgressChanged += (s, e) => { lock (texts) if (e.UserState != null) texts.Add((string)e.UserState); };
            var acme = new AcmeManager(worker);
            try
            {
                // Once the manager has been built, a plain page request to port 80 gets a 400
                // answer instead of a connection failure, so something is already listening there
                // before RunACME starts.
                var ex = Assert.Throws<WebException>(() => WebRequest.Create("http://localhost/index.html").GetResponse());
                Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)ex.Response).StatusCode);

                // "srv" becomes srv-fs.certportal.example in the result.
                string result = acme.RunACME("srv", "admin@example.com", 443);

                Assert.Contains("srv-fs.certportal.example is validated", result);
                lock (texts)
                    Assert.Contains("Running acme", texts);
            }
            finally
            {
                acme.Stop();
            }
        }

        [Fact]
        public void RunACME_RefusesADomainWithASpace()
        {
            var acme = new AcmeManager(new BackgroundWorker { WorkerReportsProgress = true });
            try
            {
                // The space is rejected with this exact text, before any certificate work.
                Assert.Equal("Failed: invalid domain or email", acme.RunACME("my srv", "admin@example.com", 443));
            }
            finally
            {
                acme.Stop();
            }
        }

        [Fact]
        public void MakeBind_BindsTheNamedCertificateAndDelBindRemovesIt()
        {
            // The certificate a renewal replaced is listed first, as it was stored first.
            var expired = Helpers.AddCertificate("CN=bindtest-fs.certportal.example", -1);
            // Both certificates share one subject; expecting the second thumbprint below shows
            // that MakeBind picks the current certificate and not the first one listed.
            var cert = Helpers.AddCertificate("CN=bindtest-fs.certportal.example");
            try
            {
                string err;
                Assert.True(AcmeManager.MakeBind(8443, "bindtest-fs.certportal.example", out err), err);
                Assert.True(AcmeManager.HasBind(8443));
                Assert.Equal(cert.Thumbprint, AcmeManager.GetCertBindThumb(8443));
                Assert.True(AcmeManager.DelBind(8443, out err), err);
                Assert.False(AcmeManager.HasBind(8443));

                // An empty name fails with the text "No domain" instead of binding anything.
                Assert.False(AcmeManager.MakeBind(8443, "", out err));
                Assert.Equal("No domain", err);
            }
            finally
            {
                // The error text is discarded so that cleanup still runs when the binding was
                // never made.
                AcmeManager.DelBind(8443, out _);
                Helpers.RemoveCertificate(cert);
                Helpers.RemoveCertificate(expired);
            }
        }
    }
}
