/*
 * Loads the saved domain, e-mail and port from the registry when the form loads and shows the
 * certificate name, whether a certificate exists for it and what, if anything, is bound to the
 * port. "Request certificate" saves the settings, disables itself and hands domain, e-mail and
 * port to a BackgroundWorker that runs AcmeManager.RunACME off the UI thread; its progress reports
 * move the bar and add log lines, and its completion logs the result, re-enables the button and
 * refreshes the status. Bind, unbind and self-signed setup run synchronously on the UI thread and
 * refresh the status afterwards. When first shown, the form checks for a newer version and can
 * hand over to ArkUpdater.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ArkServerConfig
{
    public partial class ArkServerConfigForm : Form
    {
        public ArkServerConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// "srv" gives "srv-fs.certportal.example", the name acme.exe requests the certificate for.
        /// </summary>
        private string CertName
        {
            get { return txtDomain.Text.Trim() + AcmeManager.subDomainSuffix + AcmeManager.rootDomain; }
        }

        private int Port
        {
            get
            {
                // Empty or non-numeric text falls back to 443, e.g. "" or "abc" gives 443 and
                // "8443" gives 8443.
                int port;
                return int.TryParse(txtPort.Text, out port) ? port : 443;
            }
        }

        private void ArkServerConfigForm_Load(object sender, EventArgs e)
        {
            txtDomain.Text = RegistryUtils.Read("domain");
            txtEmail.Text = RegistryUtils.Read("email");
            // Only a null result from the registry gets the default; a stored empty string stays
            // empty in the box, and Port still reads it as 443.
            txtPort.Text = RegistryUtils.Read("port") ?? "443";
            RefreshStatus();
        }

        private void ArkServerConfigForm_Shown(object sender, EventArgs e)
        {
            string version;
            try
            {
                // Returns "" when no newer version is offered, otherwise the version to offer.
                version = Utils.CheckVersion();
            }
            catch (Exception ex)
            {
                // Without this the ThreadException handler would close the whole application.
                Log("Update check failed: " + ex.Message);
                return;
            }
            if (version != "" && MessageBox.Show("Version " + version + " is available. Update now?", "Update", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // ArkUpdater restarts this program after the update only when it gets an argument.
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                Process process = new Process();
                process.StartInfo.FileName = Path.Combine(folder, "ArkUpdater.exe");
                process.StartInfo.Arguments = "restart";
                process.StartInfo.WorkingDirectory = folder;
                process.Start();
                // The form closes right after starting the updater so that the updater can replace
                // this program's files.
                Close();
            }
        }

        private void SaveSettings()
        {
            RegistryUtils.Write("domain", txtDomain.Text.Trim());
            RegistryUtils.Write("email", txtEmail.Text.Trim());
            // The parsed value is stored, not the raw text, so "abc" in the box is saved as "443".
            RegistryUtils.Write("port", Port.ToString());
        }

        private void RefreshStatus()
        {
            string name = CertName;
            int port = Port;
            lblCertName.Text = name;
            bool isValid;
            // The out value separates an expired certificate from a missing one, which gives the
            // three possible texts of the label.
            if (AcmeManager.HasCertificate(name, out isValid))
                lblCertStatus.Text = (isValid ? "Valid" : "Expired") + " until " + AcmeManager.GetCertificateExpDate(name) + ", thumbprint " + AcmeManager.CertificateThumb(name);
            else
                lblCertStatus.Text = "No certificate";

            if (AcmeManager.HasBind(port))
            {
                // The expiry is looked up by the bound thumbprint, not by CertName, so the label
                // describes whatever certificate is actually on the port, even if it belongs to
                // another name.
                string thumb = AcmeManager.GetCertBindThumb(port);
                lblBindStatus.Text = "Port " + port + " bound to " + thumb + ", expires " + AcmeManager.GetCertificateExpiration(thumb);
            }
            else
                lblBindStatus.Text = "Port " + port + " not bound";
        }

        private void Log(string text)
        {
            txtLog.AppendText(text + Environment.NewLine);
        }

        private void btnRequest_Click(object sender, EventArgs e)
        {
            SaveSettings();
            btnRequest.Enabled = false;
            // DoWork unpacks this array by position and casts each item, so the order domain,
            // e-mail, port and the int type of the port must stay as they are here.
            bgwACME.RunWorkerAsync(new object[] { txtDomain.Text.Trim(), txtEmail.Text.Trim(), Port });
        }

        private void bgwACME_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = (object[])e.Argument;
            // The manager gets the worker so that it can report progress and log text back to the
            // UI thread through ProgressChanged.
            AcmeManager acme = new AcmeManager(bgwACME);
            e.Result = acme.RunACME((string)args[0], (string)args[1], (int)args[2]);
            // Stop runs only after RunACME has returned, once the result is in place.
            acme.Stop();
        }

        private void bgwACME_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar keeps its default range of 0 to 100, so reported percentages must stay
            // within it.
            progressBar.Value = e.ProgressPercentage;
            if (e.UserState != null)
                Log(e.UserState.ToString());
        }

        private void bgwACME_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is the string RunACME returned, such as the validation message or a
            // "Failed: …" text.
            Log((string)e.Result);
            btnRequest.Enabled = true;
            RefreshStatus();
        }

        private void btnBind_Click(object sender, EventArgs e)
        {
            SaveSettings();
            string err;
            // MakeBind gets the full name with suffix, not the raw domain; an empty err means
            // success, anything else is logged as is.
            AcmeManager.MakeBind(Port, CertName, out err);
            if (err != "")
                Log(err);
            RefreshStatus();
        }

        private void btnDelBind_Click(object sender, EventArgs e)
        {
            SaveSettings();
            string err;
            AcmeManager.DelBind(Port, out err);
            if (err != "")
                Log(err);
            RefreshStatus();
        }

        private void btnSelfSigned_Click(object sender, EventArgs e)
        {
            // SetUpCert uses none of the form's fields; the status that follows describes the port
            // in the box, so it reflects this setup only when that port is the one SetUpCert used.
            Utils.SetUpCert();
            RefreshStatus();
        }
    }
}
