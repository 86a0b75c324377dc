namespace IxbeVik
{
    partial class frmDocPfx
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDocPfx));
            this.txtConfirmPFX = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.BtnClose = new System.Windows.Forms.Button();
            this.txtNewPFX = new System.Windows.Forms.TextBox();
            this.BtnOtp = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.PnlUser = new System.Windows.Forms.Panel();
            this.txtPFXPath = new System.Windows.Forms.TextBox();
            this.BtnDirBrowse = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.PnlUser.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtConfirmPFX
            // 
            this.txtConfirmPFX.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtConfirmPFX.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.txtConfirmPFX.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(110)))), ((int)(((byte)(139)))), ((int)(((byte)(184)))));
            this.txtConfirmPFX.Location = new System.Drawing.Point(49, 12);
            this.txtConfirmPFX.MaxLength = 16;
            this.txtConfirmPFX.Name = "txtConfirmPFX";
            this.txtConfirmPFX.Size = new System.Drawing.Size(492, 22);
            this.txtConfirmPFX.TabIndex = 3;
            this.txtConfirmPFX.UseSystemPasswordChar = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(34, 246);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(131, 19);
            this.label1.TabIndex = 29;
            this.label1.Text = "Confirm Password";
            // 
            // BtnClose
            // 
            this.BtnClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnClose.BackgroundImage")));
            this.BtnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnClose.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.BtnClose.ForeColor = System.Drawing.Color.White;
            this.BtnClose.Location = new System.Drawing.Point(372, 336);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(109, 40);
            this.BtnClose.TabIndex = 5;
            this.BtnClose.UseVisualStyleBackColor = false;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // txtNewPFX
            // 
            this.txtNewPFX.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtNewPFX.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.txtNewPFX.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(110)))), ((int)(((byte)(139)))), ((int)(((byte)(184)))));
            this.txtNewPFX.Location = new System.Drawing.Point(49, 12);
            this.txtNewPFX.MaxLength = 16;
            this.txtNewPFX.Name = "txtNewPFX";
            this.txtNewPFX.Size = new System.Drawing.Size(492, 22);
            this.txtNewPFX.TabIndex = 2;
            this.txtNewPFX.UseSystemPasswordChar = true;
            // 
            // BtnOtp
            // 
            this.BtnOtp.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnOtp.BackgroundImage")));
            this.BtnOtp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BtnOtp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnOtp.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.BtnOtp.ForeColor = System.Drawing.Color.White;
            this.BtnOtp.Location = new System.Drawing.Point(484, 336);
            this.BtnOtp.Name = "BtnOtp";
            this.BtnOtp.Size = new System.Drawing.Size(108, 40);
            this.BtnOtp.TabIndex = 4;
            this.BtnOtp.UseVisualStyleBackColor = false;
            this.BtnOtp.Click += new System.EventHandler(this.BtnOtp_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.label6.ForeColor = System.Drawing.Color.DimGray;
            this.label6.Location = new System.Drawing.Point(34, 166);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(132, 19);
            this.label6.TabIndex = 25;
            this.label6.Text = "Set New Password";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.DimGray;
            this.label2.Location = new System.Drawing.Point(119, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(361, 21);
            this.label2.TabIndex = 1;
            this.label2.Text = "DOWNLOAD DOCUMENT SIGNER CERTIFICATE";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // PnlUser
            // 
            this.PnlUser.BackColor = System.Drawing.Color.Transparent;
            this.PnlUser.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("PnlUser.BackgroundImage")));
            this.PnlUser.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.PnlUser.Controls.Add(this.txtPFXPath);
            this.PnlUser.Controls.Add(this.BtnDirBrowse);
            this.PnlUser.ForeColor = System.Drawing.Color.White;
            this.PnlUser.Location = new System.Drawing.Point(34, 111);
            this.PnlUser.Name = "PnlUser";
            this.PnlUser.Size = new System.Drawing.Size(556, 45);
            this.PnlUser.TabIndex = 31;
            this.PnlUser.Visible = false;
            // 
            // txtPFXPath
            // 
            this.txtPFXPath.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtPFXPath.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.txtPFXPath.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(110)))), ((int)(((byte)(139)))), ((int)(((byte)(184)))));
            this.txtPFXPath.Location = new System.Drawing.Point(49, 12);
            this.txtPFXPath.MaxLength = 0;
            this.txtPFXPath.Name = "txtPFXPath";
            this.txtPFXPath.Size = new System.Drawing.Size(397, 22);
            this.txtPFXPath.TabIndex = 35;
            // 
            // BtnDirBrowse
            // 
            this.BtnDirBrowse.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnDirBrowse.BackgroundImage")));
            this.BtnDirBrowse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BtnDirBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnDirBrowse.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.BtnDirBrowse.ForeColor = System.Drawing.Color.White;
            this.BtnDirBrowse.Location = new System.Drawing.Point(450, 5);
            this.BtnDirBrowse.Name = "BtnDirBrowse";
            this.BtnDirBrowse.Size = new System.Drawing.Size(102, 35);
            this.BtnDirBrowse.TabIndex = 6;
            this.BtnDirBrowse.UseVisualStyleBackColor = false;
            this.BtnDirBrowse.Click += new System.EventHandler(this.BtnDirBrowse_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.label3.ForeColor = System.Drawing.Color.DimGray;
            this.label3.Location = new System.Drawing.Point(143, 61);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(273, 19);
            this.label3.TabIndex = 32;
            this.label3.Text = "Download Into Your Local System (.pfx)";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.PnlUser);
            this.panel1.Controls.Add(this.BtnOtp);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.BtnClose);
            this.panel1.ForeColor = System.Drawing.Color.White;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(622, 410);
            this.panel1.TabIndex = 33;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Transparent;
            this.panel3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel3.BackgroundImage")));
            this.panel3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel3.Controls.Add(this.txtConfirmPFX);
            this.panel3.ForeColor = System.Drawing.Color.White;
            this.panel3.Location = new System.Drawing.Point(34, 271);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(556, 45);
            this.panel3.TabIndex = 37;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel2.Controls.Add(this.txtNewPFX);
            this.panel2.ForeColor = System.Drawing.Color.White;
            this.panel2.Location = new System.Drawing.Point(34, 191);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(556, 45);
            this.panel2.TabIndex = 36;
            // 
            // frmDocPfx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(624, 411);
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmDocPfx";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.frmDocPfx_Load);
            this.PnlUser.ResumeLayout(false);
            this.PnlUser.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtConfirmPFX;
        private System.Windows.Forms.Label label1;        
        private System.Windows.Forms.Button BtnClose;
        private System.Windows.Forms.TextBox txtNewPFX;
        private System.Windows.Forms.Button BtnOtp;
        private System.Windows.Forms.Label label6;        
        private System.Windows.Forms.Panel PnlUser;
        private System.Windows.Forms.Button BtnDirBrowse;        
        private System.Windows.Forms.TextBox txtPFXPath;
        private System.Windows.Forms.Label label3;        
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
    }
}
