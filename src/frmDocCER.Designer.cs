namespace IxbeVik
{
    partial class frmDocCER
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
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtCSRPath = new System.Windows.Forms.TextBox();
            this.BtnCSRBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtCERPath = new System.Windows.Forms.TextBox();
            this.BtnDirBrowse = new System.Windows.Forms.Button();
            this.BtnOtp = new System.Windows.Forms.Button();
            this.BtnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.Color.DimGray;
            this.label2.Location = new System.Drawing.Point(80, 20);
            this.label2.Name = "label2";
            this.label2.TabIndex = 1;
            this.label2.Text = "DOWNLOAD DOCUMENT SIGNER CERTIFICATE";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.label3.ForeColor = System.Drawing.Color.DimGray;
            this.label3.Location = new System.Drawing.Point(34, 70);
            this.label3.Name = "label3";
            this.label3.TabIndex = 2;
            this.label3.Text = "CSR file of this application (.csr)";
            // 
            // txtCSRPath
            // 
            this.txtCSRPath.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.txtCSRPath.Location = new System.Drawing.Point(38, 95);
            this.txtCSRPath.Name = "txtCSRPath";
            this.txtCSRPath.Size = new System.Drawing.Size(420, 27);
            this.txtCSRPath.TabIndex = 3;
            // 
            // BtnCSRBrowse
            // 
            this.BtnCSRBrowse.Location = new System.Drawing.Point(468, 94);
            this.BtnCSRBrowse.Name = "BtnCSRBrowse";
            this.BtnCSRBrowse.Size = new System.Drawing.Size(102, 29);
            this.BtnCSRBrowse.TabIndex = 4;
            this.BtnCSRBrowse.Text = "Browse";
            this.BtnCSRBrowse.Click += new System.EventHandler(this.BtnCSRBrowse_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(34, 140);
            this.label1.Name = "label1";
            this.label1.TabIndex = 5;
            this.label1.Text = "Download Into Your Local System (.cer)";
            // 
            // txtCERPath
            // 
            this.txtCERPath.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.txtCERPath.Location = new System.Drawing.Point(38, 165);
            this.txtCERPath.Name = "txtCERPath";
            this.txtCERPath.Size = new System.Drawing.Size(420, 27);
            this.txtCERPath.TabIndex = 6;
            // 
            // BtnDirBrowse
            // 
            this.BtnDirBrowse.Location = new System.Drawing.Point(468, 164);
            this.BtnDirBrowse.Name = "BtnDirBrowse";
            this.BtnDirBrowse.Size = new System.Drawing.Size(102, 29);
            this.BtnDirBrowse.TabIndex = 7;
            this.BtnDirBrowse.Text = "Browse";
            this.BtnDirBrowse.Click += new System.EventHandler(this.BtnDirBrowse_Click);
            // 
            // BtnOtp
            // 
            this.BtnOtp.Location = new System.Drawing.Point(462, 225);
            this.BtnOtp.Name = "BtnOtp";
            this.BtnOtp.Size = new System.Drawing.Size(108, 40);
            this.BtnOtp.TabIndex = 8;
            this.BtnOtp.Text = "Submit";
            this.BtnOtp.Click += new System.EventHandler(this.BtnOtp_Click);
            // 
            // BtnClose
            // 
            this.BtnClose.Location = new System.Drawing.Point(350, 225);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(108, 40);
            this.BtnClose.TabIndex = 9;
            this.BtnClose.Text = "Close";
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // frmDocCER
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(610, 290);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtCSRPath);
            this.Controls.Add(this.BtnCSRBrowse);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtCERPath);
            this.Controls.Add(this.BtnDirBrowse);
            this.Controls.Add(this.BtnOtp);
            this.Controls.Add(this.BtnClose);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmDocCER";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DOCUMENT SIGNER CERTIFICATE";
            this.Load += new System.EventHandler(this.frmDocCER_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtCSRPath;
        private System.Windows.Forms.Button BtnCSRBrowse;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtCERPath;
        private System.Windows.Forms.Button BtnDirBrowse;
        private System.Windows.Forms.Button BtnOtp;
        private System.Windows.Forms.Button BtnClose;
    }
}
