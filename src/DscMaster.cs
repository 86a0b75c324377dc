using System;
using System.Windows.Forms;

namespace IxbeVik
{
    /// <summary>
    /// The main window after login. It hosts the pending list; closing it ends the program, since
    /// the login window is only hidden.
    /// </summary>
    public class DscMaster : Form
    {
        private frmDSCList objDSCList;

        public DscMaster()
        {
            InitializeComponent();
        }

        private void DscMaster_Load(object sender, EventArgs e)
        {
            objDSCList = new frmDSCList();
            objDSCList.TopLevel = false;
            objDSCList.Dock = DockStyle.Fill;
            this.Controls.Add(objDSCList);
            objDSCList.Show();
        }

        private void DscMaster_FormClosed(object sender, FormClosedEventArgs e)
        {
            new Utility().LogError("2.0 Application close.");
            Application.Exit();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DscMaster
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1024, 615);
            this.Name = "DscMaster";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VallaBex - ISSUANCE DSC";
            this.Load += new System.EventHandler(this.DscMaster_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DscMaster_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
