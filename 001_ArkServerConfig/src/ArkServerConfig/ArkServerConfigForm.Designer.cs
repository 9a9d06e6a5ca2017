namespace ArkServerConfig
{
    partial class ArkServerConfigForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDomain = new System.Windows.Forms.Label();
            this.lblEmail = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblCertName = new System.Windows.Forms.Label();
            this.lblCertStatus = new System.Windows.Forms.Label();
            this.lblBindStatus = new System.Windows.Forms.Label();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.btnRequest = new System.Windows.Forms.Button();
            this.btnBind = new System.Windows.Forms.Button();
            this.btnDelBind = new System.Windows.Forms.Button();
            this.btnSelfSigned = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.bgwACME = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // lblDomain
            // 
            this.lblDomain.AutoSize = true;
            this.lblDomain.Location = new System.Drawing.Point(12, 15);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.TabIndex = 0;
            this.lblDomain.Text = "Server name";
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(12, 41);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.TabIndex = 2;
            this.lblEmail.Text = "E-mail";
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(12, 67);
            this.lblPort.Name = "lblPort";
            this.lblPort.TabIndex = 4;
            this.lblPort.Text = "HTTPS port";
            // 
            // lblCertName
            // 
            this.lblCertName.AutoSize = true;
            this.lblCertName.Location = new System.Drawing.Point(12, 95);
            this.lblCertName.Name = "lblCertName";
            this.lblCertName.TabIndex = 6;
            this.lblCertName.Text = "";
            // 
            // lblCertStatus
            // 
            this.lblCertStatus.AutoSize = true;
            this.lblCertStatus.Location = new System.Drawing.Point(12, 117);
            this.lblCertStatus.Name = "lblCertStatus";
            this.lblCertStatus.TabIndex = 7;
            this.lblCertStatus.Text = "";
            // 
            // lblBindStatus
            // 
            this.lblBindStatus.AutoSize = true;
            this.lblBindStatus.Location = new System.Drawing.Point(12, 139);
            this.lblBindStatus.Name = "lblBindStatus";
            this.lblBindStatus.TabIndex = 8;
            this.lblBindStatus.Text = "";
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new System.Drawing.Point(110, 12);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(200, 20);
            this.txtDomain.TabIndex = 1;
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(110, 38);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(200, 20);
            this.txtEmail.TabIndex = 3;
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(110, 64);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(60, 20);
            this.txtPort.TabIndex = 5;
            // 
            // btnRequest
            // 
            this.btnRequest.Location = new System.Drawing.Point(12, 160);
            this.btnRequest.Name = "btnRequest";
            this.btnRequest.Size = new System.Drawing.Size(130, 25);
            this.btnRequest.TabIndex = 9;
            this.btnRequest.Text = "Request certificate";
            this.btnRequest.Click += new System.EventHandler(this.btnRequest_Click);
            // 
            // btnBind
            // 
            this.btnBind.Location = new System.Drawing.Point(148, 160);
            this.btnBind.Name = "btnBind";
            this.btnBind.Size = new System.Drawing.Size(130, 25);
            this.btnBind.TabIndex = 10;
            this.btnBind.Text = "Bind";
            this.btnBind.Click += new System.EventHandler(this.btnBind_Click);
            // 
            // btnDelBind
            // 
            this.btnDelBind.Location = new System.Drawing.Point(284, 160);
            this.btnDelBind.Name = "btnDelBind";
            this.btnDelBind.Size = new System.Drawing.Size(130, 25);
            this.btnDelBind.TabIndex = 11;
            this.btnDelBind.Text = "Remove binding";
            this.btnDelBind.Click += new System.EventHandler(this.btnDelBind_Click);
            // 
            // btnSelfSigned
            // 
            this.btnSelfSigned.Location = new System.Drawing.Point(420, 160);
            this.btnSelfSigned.Name = "btnSelfSigned";
            this.btnSelfSigned.Size = new System.Drawing.Size(130, 25);
            this.btnSelfSigned.TabIndex = 12;
            this.btnSelfSigned.Text = "Self-signed certificate";
            this.btnSelfSigned.Click += new System.EventHandler(this.btnSelfSigned_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 192);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(538, 20);
            this.progressBar.TabIndex = 13;
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(12, 218);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(538, 180);
            this.txtLog.TabIndex = 14;
            // 
            // bgwACME
            // 
            this.bgwACME.WorkerReportsProgress = true;
            this.bgwACME.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwACME_DoWork);
            this.bgwACME.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwACME_ProgressChanged);
            this.bgwACME.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwACME_RunWorkerCompleted);
            // 
            // ArkServerConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(562, 410);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnSelfSigned);
            this.Controls.Add(this.btnDelBind);
            this.Controls.Add(this.btnBind);
            this.Controls.Add(this.btnRequest);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.lblBindStatus);
            this.Controls.Add(this.lblCertStatus);
            this.Controls.Add(this.lblCertName);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.lblDomain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ArkServerConfigForm";
            this.Text = "Access File Server Configuration";
            this.Load += new System.EventHandler(this.ArkServerConfigForm_Load);
            this.Shown += new System.EventHandler(this.ArkServerConfigForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblDomain;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblCertName;
        private System.Windows.Forms.Label lblCertStatus;
        private System.Windows.Forms.Label lblBindStatus;
        private System.Windows.Forms.TextBox txtDomain;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Button btnRequest;
        private System.Windows.Forms.Button btnBind;
        private System.Windows.Forms.Button btnDelBind;
        private System.Windows.Forms.Button btnSelfSigned;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TextBox txtLog;
        private System.ComponentModel.BackgroundWorker bgwACME;
    }
}
