namespace IxbeVik
{
    partial class frmChkToken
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmChkToken));
            this.BtnClose = new System.Windows.Forms.Button();
            this.BtnSubmit = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.RdomToken = new System.Windows.Forms.RadioButton();
            this.rdoProx = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rdoGemalto = new System.Windows.Forms.RadioButton();
            this.rdoePass = new System.Windows.Forms.RadioButton();
            this.rdoSafeNet = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // BtnClose
            // 
            this.BtnClose.BackColor = System.Drawing.Color.Transparent;
            this.BtnClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnClose.BackgroundImage")));
            this.BtnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnClose.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.BtnClose.ForeColor = System.Drawing.Color.Transparent;
            this.BtnClose.Location = new System.Drawing.Point(188, 229);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(108, 39);
            this.BtnClose.TabIndex = 5;
            this.BtnClose.UseVisualStyleBackColor = false;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // BtnSubmit
            // 
            this.BtnSubmit.BackColor = System.Drawing.Color.Transparent;
            this.BtnSubmit.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnSubmit.BackgroundImage")));
            this.BtnSubmit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BtnSubmit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnSubmit.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.BtnSubmit.ForeColor = System.Drawing.Color.Transparent;
            this.BtnSubmit.Location = new System.Drawing.Point(302, 229);
            this.BtnSubmit.Name = "BtnSubmit";
            this.BtnSubmit.Size = new System.Drawing.Size(108, 39);
            this.BtnSubmit.TabIndex = 4;
            this.BtnSubmit.UseVisualStyleBackColor = false;
            this.BtnSubmit.Click += new System.EventHandler(this.BtnSubmit_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.DimGray;
            this.label2.Location = new System.Drawing.Point(153, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(312, 21);
            this.label2.TabIndex = 1;
            this.label2.Text = "CHOOSE YOUR TOKEN FOR DOWNLOAD";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // RdomToken
            // 
            this.RdomToken.AutoSize = true;
            this.RdomToken.BackColor = System.Drawing.Color.Transparent;
            this.RdomToken.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.RdomToken.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RdomToken.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.RdomToken.ForeColor = System.Drawing.Color.DimGray;
            this.RdomToken.Location = new System.Drawing.Point(244, 177);
            this.RdomToken.Name = "RdomToken";
            this.RdomToken.Size = new System.Drawing.Size(83, 23);
            this.RdomToken.TabIndex = 36;
            this.RdomToken.Text = "mToken ";
            this.RdomToken.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.RdomToken.UseVisualStyleBackColor = false;
            this.RdomToken.Click += new System.EventHandler(this.RdoToken_Click);
            // 
            // rdoProx
            // 
            this.rdoProx.AutoSize = true;
            this.rdoProx.BackColor = System.Drawing.Color.Transparent;
            this.rdoProx.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.rdoProx.Checked = true;
            this.rdoProx.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoProx.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.rdoProx.ForeColor = System.Drawing.Color.DimGray;
            this.rdoProx.Location = new System.Drawing.Point(244, 143);
            this.rdoProx.Name = "rdoProx";
            this.rdoProx.Size = new System.Drawing.Size(86, 23);
            this.rdoProx.TabIndex = 35;
            this.rdoProx.TabStop = true;
            this.rdoProx.Text = "Proxkey ";
            this.rdoProx.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.rdoProx.UseVisualStyleBackColor = false;
            this.rdoProx.Click += new System.EventHandler(this.RdoToken_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox1.BackgroundImage")));
            this.groupBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.groupBox1.Controls.Add(this.BtnClose);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.BtnSubmit);
            this.groupBox1.Controls.Add(this.rdoGemalto);
            this.groupBox1.Controls.Add(this.rdoePass);
            this.groupBox1.Controls.Add(this.rdoSafeNet);
            this.groupBox1.Controls.Add(this.RdomToken);
            this.groupBox1.Controls.Add(this.rdoProx);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox1.ForeColor = System.Drawing.Color.Transparent;
            this.groupBox1.Location = new System.Drawing.Point(3, -3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(538, 303);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            // 
            // rdoGemalto
            // 
            this.rdoGemalto.AutoSize = true;
            this.rdoGemalto.BackColor = System.Drawing.Color.Transparent;
            this.rdoGemalto.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.rdoGemalto.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoGemalto.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.rdoGemalto.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(113)))), ((int)(((byte)(143)))), ((int)(((byte)(189)))));
            this.rdoGemalto.Location = new System.Drawing.Point(21, 284);
            this.rdoGemalto.Name = "rdoGemalto";
            this.rdoGemalto.Size = new System.Drawing.Size(62, 23);
            this.rdoGemalto.TabIndex = 39;
            this.rdoGemalto.Text = "------";
            this.rdoGemalto.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.rdoGemalto.UseVisualStyleBackColor = false;
            this.rdoGemalto.Visible = false;
            this.rdoGemalto.Click += new System.EventHandler(this.RdoToken_Click);
            // 
            // rdoePass
            // 
            this.rdoePass.AutoSize = true;
            this.rdoePass.BackColor = System.Drawing.Color.Transparent;
            this.rdoePass.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.rdoePass.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoePass.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.rdoePass.ForeColor = System.Drawing.Color.DimGray;
            this.rdoePass.Location = new System.Drawing.Point(243, 109);
            this.rdoePass.Name = "rdoePass";
            this.rdoePass.Size = new System.Drawing.Size(95, 23);
            this.rdoePass.TabIndex = 38;
            this.rdoePass.Text = "ePass2003";
            this.rdoePass.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.rdoePass.UseVisualStyleBackColor = false;
            this.rdoePass.Click += new System.EventHandler(this.RdoToken_Click);
            // 
            // rdoSafeNet
            // 
            this.rdoSafeNet.AutoSize = true;
            this.rdoSafeNet.BackColor = System.Drawing.Color.Transparent;
            this.rdoSafeNet.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.rdoSafeNet.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoSafeNet.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.rdoSafeNet.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(113)))), ((int)(((byte)(143)))), ((int)(((byte)(189)))));
            this.rdoSafeNet.Location = new System.Drawing.Point(21, 255);
            this.rdoSafeNet.Name = "rdoSafeNet";
            this.rdoSafeNet.Size = new System.Drawing.Size(79, 23);
            this.rdoSafeNet.TabIndex = 37;
            this.rdoSafeNet.Text = "SafeNet";
            this.rdoSafeNet.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.rdoSafeNet.UseVisualStyleBackColor = false;
            this.rdoSafeNet.Visible = false;
            this.rdoSafeNet.Click += new System.EventHandler(this.RdoToken_Click);
            // 
            // frmChkToken
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(546, 302);
            this.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmChkToken";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button BtnClose;
        private System.Windows.Forms.Button BtnSubmit;
        private System.Windows.Forms.RadioButton RdomToken;
        private System.Windows.Forms.RadioButton rdoProx;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rdoGemalto;
        private System.Windows.Forms.RadioButton rdoePass;
        private System.Windows.Forms.RadioButton rdoSafeNet;
    }
}
