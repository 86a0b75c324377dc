/*
 * Fills a fixed drop-down list from Program.years and writes the shown item into Program.CertYear
 * from FormClosing, so OK and every other way of closing store it.
 */
using System;
using System.Windows.Forms;

namespace IxbeVik
{
    /// <summary>
    /// Picks one of Program.years into Program.CertYear. The first year is shown at start, so
    /// closing the window keeps a year of this application.
    /// </summary>
    public class frmCertType : Form
    {
        private Label lblYear;
        private ComboBox cmbYear;
        private Button BtnOk;

        public frmCertType()
        {
            InitializeComponent();
            cmbYear.Items.AddRange(Program.years);
            // Program.years needs at least one entry, as index 0 is selected here.
            cmbYear.SelectedIndex = 0;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void frmCertType_FormClosing(object sender, FormClosingEventArgs e)
        {
            Program.CertYear = cmbYear.Text;
        }

        private void InitializeComponent()
        {
            this.lblYear = new System.Windows.Forms.Label();
            this.cmbYear = new System.Windows.Forms.ComboBox();
            this.BtnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblYear
            // 
            this.lblYear.AutoSize = true;
            this.lblYear.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblYear.ForeColor = System.Drawing.Color.DimGray;
            this.lblYear.Location = new System.Drawing.Point(20, 20);
            this.lblYear.Name = "lblYear";
            this.lblYear.Text = "Select certificate validity (years)";
            // 
            // cmbYear
            // 
            this.cmbYear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbYear.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.cmbYear.Location = new System.Drawing.Point(24, 55);
            this.cmbYear.Name = "cmbYear";
            this.cmbYear.Size = new System.Drawing.Size(200, 25);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(240, 53);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new System.Drawing.Size(90, 30);
            this.BtnOk.Text = "OK";
            this.BtnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // frmCertType
            // 
            this.AcceptButton = this.BtnOk;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(350, 105);
            this.Controls.Add(this.lblYear);
            this.Controls.Add(this.cmbYear);
            this.Controls.Add(this.BtnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmCertType";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CERTIFICATE VALIDITY";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCertType_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
