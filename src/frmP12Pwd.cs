/*
 * Collects a PFX password typed twice and, when built with askFolder true, a folder to save into;
 * otherwise the folder row is hidden and the checks skip it. Submit stores P12Certpwd and
 * SysP12FilePath and closes with DialogResult.OK, while Close leaves both fields empty.
 */
using System;
using System.Windows.Forms;

namespace IxbeVik
{
    /// <summary>
    /// The encryption PFX password, entered twice, and in local-save mode the folder to save the
    /// PFX into. Closes with OK only when the entries pass the checks frmDocPfx makes.
    /// </summary>
    public class frmP12Pwd : Form
    {
        public string P12Certpwd = "";
        public string SysP12FilePath = "";
        private Label lblTitle;
        private Label lblFolder;
        private TextBox txtPFXPath;
        private Button BtnDirBrowse;
        private Label lblNew;
        private TextBox txtNewPFX;
        private Label lblConfirm;
        private TextBox txtConfirmPFX;
        private Button BtnOtp;
        private Button BtnClose;

        public frmP12Pwd(bool askFolder)
        {
            InitializeComponent();
            lblFolder.Visible = askFolder;
            txtPFXPath.Visible = askFolder;
            BtnDirBrowse.Visible = askFolder;
        }

        private void BtnOtp_Click(object sender, EventArgs e)
        {
            string strMsg = "";
            // Visible here stands for askFolder, so a hidden folder box is never required.
            if (txtPFXPath.Visible && string.IsNullOrEmpty(txtPFXPath.Text))
                strMsg = "Please select download location in your local System.";
            else if (string.IsNullOrEmpty(txtNewPFX.Text.Trim()))
                strMsg = "Please Set Password.";
            else if (string.IsNullOrEmpty(txtConfirmPFX.Text.Trim()))
                strMsg = "Please enter Confirm Password.";
            else if (txtNewPFX.Text.Trim() != txtConfirmPFX.Text.Trim())
                strMsg = "Confirm Password not match." + "\r\n Please try again. ";
            if (strMsg != "")
            {
                MessageBox.Show("Dear " + Program.UserName + "," + "\r\n" + strMsg, "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            P12Certpwd = txtNewPFX.Text;
            // In password-only mode this is the hidden box's text, empty unless something filled
            // it.
            SysP12FilePath = txtPFXPath.Text;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnDirBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.ShowNewFolderButton = true;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                txtPFXPath.Text = folderBrowserDialog1.SelectedPath;
        }

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblFolder = new System.Windows.Forms.Label();
            this.txtPFXPath = new System.Windows.Forms.TextBox();
            this.BtnDirBrowse = new System.Windows.Forms.Button();
            this.lblNew = new System.Windows.Forms.Label();
            this.txtNewPFX = new System.Windows.Forms.TextBox();
            this.lblConfirm = new System.Windows.Forms.Label();
            this.txtConfirmPFX = new System.Windows.Forms.TextBox();
            this.BtnOtp = new System.Windows.Forms.Button();
            this.BtnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.DimGray;
            this.lblTitle.Location = new System.Drawing.Point(20, 15);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Text = "SET ENCRYPTION CERTIFICATE (.pfx) PASSWORD";
            // 
            // lblFolder
            // 
            this.lblFolder.AutoSize = true;
            this.lblFolder.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblFolder.ForeColor = System.Drawing.Color.DimGray;
            this.lblFolder.Location = new System.Drawing.Point(20, 55);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Text = "Download Into Your Local System (.pfx)";
            // 
            // txtPFXPath
            // 
            this.txtPFXPath.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.txtPFXPath.Location = new System.Drawing.Point(24, 80);
            this.txtPFXPath.Name = "txtPFXPath";
            this.txtPFXPath.Size = new System.Drawing.Size(330, 27);
            this.txtPFXPath.TabIndex = 1;
            // 
            // BtnDirBrowse
            // 
            this.BtnDirBrowse.Location = new System.Drawing.Point(364, 79);
            this.BtnDirBrowse.Name = "BtnDirBrowse";
            this.BtnDirBrowse.Size = new System.Drawing.Size(90, 29);
            this.BtnDirBrowse.TabIndex = 2;
            this.BtnDirBrowse.Text = "Browse";
            this.BtnDirBrowse.Click += new System.EventHandler(this.BtnDirBrowse_Click);
            // 
            // lblNew
            // 
            this.lblNew.AutoSize = true;
            this.lblNew.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblNew.ForeColor = System.Drawing.Color.DimGray;
            this.lblNew.Location = new System.Drawing.Point(20, 120);
            this.lblNew.Name = "lblNew";
            this.lblNew.Text = "Set New Password";
            // 
            // txtNewPFX
            // 
            this.txtNewPFX.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.txtNewPFX.Location = new System.Drawing.Point(24, 145);
            this.txtNewPFX.MaxLength = 16;
            this.txtNewPFX.Name = "txtNewPFX";
            this.txtNewPFX.Size = new System.Drawing.Size(430, 27);
            this.txtNewPFX.TabIndex = 3;
            this.txtNewPFX.UseSystemPasswordChar = true;
            // 
            // lblConfirm
            // 
            this.lblConfirm.AutoSize = true;
            this.lblConfirm.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblConfirm.ForeColor = System.Drawing.Color.DimGray;
            this.lblConfirm.Location = new System.Drawing.Point(20, 185);
            this.lblConfirm.Name = "lblConfirm";
            this.lblConfirm.Text = "Confirm Password";
            // 
            // txtConfirmPFX
            // 
            this.txtConfirmPFX.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.txtConfirmPFX.Location = new System.Drawing.Point(24, 210);
            this.txtConfirmPFX.MaxLength = 16;
            this.txtConfirmPFX.Name = "txtConfirmPFX";
            this.txtConfirmPFX.Size = new System.Drawing.Size(430, 27);
            this.txtConfirmPFX.TabIndex = 4;
            this.txtConfirmPFX.UseSystemPasswordChar = true;
            // 
            // BtnOtp
            // 
            this.BtnOtp.Location = new System.Drawing.Point(364, 255);
            this.BtnOtp.Name = "BtnOtp";
            this.BtnOtp.Size = new System.Drawing.Size(90, 32);
            this.BtnOtp.TabIndex = 5;
            this.BtnOtp.Text = "Submit";
            this.BtnOtp.Click += new System.EventHandler(this.BtnOtp_Click);
            // 
            // BtnClose
            // 
            this.BtnClose.Location = new System.Drawing.Point(264, 255);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(90, 32);
            this.BtnClose.TabIndex = 6;
            this.BtnClose.Text = "Close";
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // frmP12Pwd
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(480, 305);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblFolder);
            this.Controls.Add(this.txtPFXPath);
            this.Controls.Add(this.BtnDirBrowse);
            this.Controls.Add(this.lblNew);
            this.Controls.Add(this.txtNewPFX);
            this.Controls.Add(this.lblConfirm);
            this.Controls.Add(this.txtConfirmPFX);
            this.Controls.Add(this.BtnOtp);
            this.Controls.Add(this.BtnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmP12Pwd";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ENCRYPTION CERTIFICATE";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
