/*
 * Checks three Utils functions: which addresses count as non-routable, which served versions
 * CheckVersion reports, and whether SetUpCert binds an existing AccessServerCert certificate to a
 * free port 443.
 */
using System.Net;
using ArkServerConfig;
using Xunit;

namespace ArkTests
{
    public class UtilsTests
    {
        [Fact]
        public void IsNonRoutableIpAddress_SeparatesPrivateFromPublicAddresses()
        {
            // Null, empty and unparsable text count as non-routable just like private, loopback
            // and unspecified addresses.
            foreach (string ip in new[] { "10.1.2.3", "172.16.0.1", "172.31.255.255", "192.168.1.1", "127.0.0.1", "0.1.2.3", "::1", "::", "2001:db8::", null, "", "not an address" })
                Assert.True(Utils.IsNonRoutableIpAddress(ip), ip);
            foreach (string ip in new[] { "8.8.8.8", "172.32.0.1", "2001:4860::8888" })
                Assert.False(Utils.IsNonRoutableIpAddress(ip), ip);
        }

        [Fact]
        public void CheckVersion_ReturnsOnlyAServedVersionAboveItsOwn()
        {
            // The default proxy is shared by the whole process, so it is saved here and restored
            // in the finally block.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            using (var server = new UpdateServer(""))
            {
                try
                {
                    // Stands in for http_proxy, which a new process would follow.
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
                    // Each pair is served text and expected result: higher versions come back as
                    // served, even "2.0" with two parts, while equal or lower ones give "".
                    foreach (var served in new[] { new[] { "1.0.0.1", "1.0.0.1" }, new[] { "2.0", "2.0" }, new[] { "1.0.0.0", "" }, new[] { "0.9.9.9", "" } })
                    {
                        server.Serve(served[0]);
                        Assert.Equal(served[1], Utils.CheckVersion());
                    }
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
        }

        [Fact]
        public void SetUpCert_BindsAnExistingServerCertificateToAFreePort443()
        {
            var cert = Helpers.AddCertificate("CN=AccessServerCert");
            try
            {
                // Any existing binding on 443 is removed first so that SetUpCert finds the port
                // free.
                AcmeManager.DelBind(443, out _);
                Utils.SetUpCert();
                Assert.Equal(cert.Thumbprint, AcmeManager.GetCertBindThumb(443));
            }
            finally
            {
                AcmeManager.DelBind(443, out _);
                Helpers.RemoveCertificate(cert);
            }
        }
    }
}
