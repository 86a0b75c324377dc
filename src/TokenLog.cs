/*
 * Masked PIN prompt of up to 30 characters: OK, or Enter through AcceptButton, copies the text
 * into txtpin and closes with DialogResult.OK.
 */
using System;
using System.Windows.Forms;

namespace IxbeVik
{
    /// <summary>
    /// The token PIN prompt. txtpin holds what was typed when OK is pressed, and stays null when
    /// the prompt is closed without OK.
    /// </summary>
    public class TokenLog : Form
    {
        public string txtpin;
        private Label lblPin;
        private TextBox textBoxPin;
        private Button BtnOk;

        public TokenLog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Stored as typed, so an empty box gives an empty string, not null.
            txtpin = textBoxPin.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblPin = new System.Windows.Forms.Label();
            this.textBoxPin = new System.Windows.Forms.TextBox();
            this.BtnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPin
            // 
            this.lblPin.AutoSize = true;
            this.lblPin.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblPin.ForeColor = System.Drawing.Color.DimGray;
            this.lblPin.Location = new System.Drawing.Point(20, 20);
            this.lblPin.Name = "lblPin";
            this.lblPin.Text = "Enter token PIN";
            // 
            // textBoxPin
            // 
            this.textBoxPin.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.textBoxPin.Location = new System.Drawing.Point(24, 55);
            this.textBoxPin.MaxLength = 30;
            this.textBoxPin.Name = "textBoxPin";
            this.textBoxPin.Size = new System.Drawing.Size(200, 27);
            this.textBoxPin.UseSystemPasswordChar = true;
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(240, 53);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new System.Drawing.Size(90, 30);
            this.BtnOk.Text = "OK";
            this.BtnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // TokenLog
            // 
            this.AcceptButton = this.BtnOk;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(350, 105);
            this.Controls.Add(this.lblPin);
            this.Controls.Add(this.textBoxPin);
            this.Controls.Add(this.BtnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TokenLog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TOKEN LOGIN";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
