/*
 * Writes settings to the registry, opens the form and checks that the boxes and the derived
 * certificate name show them, then clicks Bind for a name that has no certificate and expects the
 * log to say so.
 */
using System.Windows.Forms;
using ArkServerConfig;
using Xunit;

namespace ArkTests
{
    public class ArkServerConfigFormTests
    {
        [Fact]
        public void Form_ShowsStoredSettingsAndLogsABindWithoutCertificate()
        {
            RegistryUtils.Write("domain", "formtest");
            RegistryUtils.Write("email", "formtest@example.com");
            RegistryUtils.Write("port", "8444");
            using (var form = new ArkServerConfigForm())
            {
                // Show raises Load, which reads the registry values written above.
                form.Show();
                Assert.Equal("formtest", form.Controls["txtDomain"].Text);
                Assert.Equal("formtest@example.com", form.Controls["txtEmail"].Text);
                Assert.Equal("8444", form.Controls["txtPort"].Text);
                Assert.Equal("formtest-fs.certportal.example", form.Controls["lblCertName"].Text);

                ((Button)form.Controls["btnBind"]).PerformClick();

                // A failed bind is reported only in the log box, not by an exception.
                Assert.Contains("No certificate", form.Controls["txtLog"].Text);
            }
        }
    }
}
