using System;
using System.Windows.Forms;

namespace IxbeVik
{
    /// <summary>
    /// Tells the user the service's answer to the version check.
    /// </summary>
    public class FrmVersion : Form
    {
        private Label lblMessage;
        private Button BtnOk;

        public FrmVersion()
        {
            InitializeComponent();
            lblMessage.Text = Program.VerResult.message;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.BtnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblMessage.ForeColor = System.Drawing.Color.DimGray;
            this.lblMessage.Location = new System.Drawing.Point(20, 20);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(400, 80);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(330, 110);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new System.Drawing.Size(90, 30);
            this.BtnOk.Text = "OK";
            this.BtnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // FrmVersion
            // 
            this.AcceptButton = this.BtnOk;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(440, 155);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.BtnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FrmVersion";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VERSION INFORMATION";
            this.ResumeLayout(false);
        }
    }
}
