/*
 * Lets the user pick a CSR file and a folder, uploads the CSR with the application id to the
 * Dscutility service, and downloads the certificate whose path comes back in the JSON reply.
 * BtnOtp_Click checks both inputs, stores DownloadCER's result in DOCFlag and closes the window.
 * DownloadCER collects numbered step lines in outputstring, logs each step through Utility, and
 * passes the text to frmDocPfx.SucessAPI or frmDocPfx.DSCFailedAPI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Configuration;

namespace IxbeVik
{
    public partial class frmDocCER : Form
    {
        /// <summary>
        /// True once the certificate file of this application is saved in the chosen folder.
        /// </summary>
        public bool DOCFlag;
        private string outputstring = "\r\n";
        /// <summary>
        /// Built from the RestURL app setting; string.Concat treats a missing setting as empty,
        /// leaving only /Dscutility/.
        /// </summary>
        private string RestURL = string.Concat(ConfigurationManager.AppSettings["RestURL"], "/Dscutility/");
        private Utility ut = new Utility();

        /// <summary>
        ///  Contructor Initialization
        /// </summary>
        public frmDocCER()
        {
            InitializeComponent();
        }
        /// <summary>
        ///  Checks the CSR file and the folder, then sends the CSR and saves the certificate
        /// </summary>
        private void BtnOtp_Click(object sender, EventArgs e)
        {
            string strMsg = "";
            // Checks run in order, so only the first problem is shown; the folder is only tested
            // for being empty, and a folder that does not exist fails later inside DownloadCER's
            // catch.
            if (string.IsNullOrEmpty(txtCSRPath.Text) || !File.Exists(txtCSRPath.Text))
                strMsg = "Please select the CSR file made for this application.";
            else if (string.IsNullOrEmpty(txtCERPath.Text))
                strMsg = "Please select download location in your local System.";
            if (strMsg != "")
            {
                MessageBox.Show("Dear " + Program.UserName + "," + "\r\n" + strMsg, "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // The window closes after any attempt, failed or not; DOCFlag tells callers which.
            DOCFlag = DownloadCER();
            this.BtnOtp.DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// Uploads the CSR to getcsrfile, saves the issued certificate in the folder and reports
        /// the result as frmDocPfx does
        /// </summary>
        private bool DownloadCER()
        {
            ut.LogError("5.4 Document Signer certificate file process has started for Application Id :" + Program.APPNo);
            outputstring += "1. Document Signer certificate file process has started. Application Id: " + Program.APPNo + "\r\n";
            try
            {
                Dictionary<string, object> postParameters = new Dictionary<string, object>();
                postParameters.Add("applicationid", Program.APPNo);
                // The whole CSR is sent as its bytes with its bare file name, under the form field
                // test beside applicationid.
                postParameters.Add("test", new FileParameter(File.ReadAllBytes(txtCSRPath.Text), Path.GetFileName(txtCSRPath.Text)));
                string jsonResult;
                using (HttpWebResponse webResponse = Mainfrm.MultipartFormDataPost(RestURL, "IxbeVik", postParameters))
                using (StreamReader responseReader = new StreamReader(webResponse.GetResponseStream()))
                    jsonResult = responseReader.ReadToEnd();
                ResData objRes = new JavaScriptSerializer().Deserialize<ResData>(jsonResult);
                // Any success value other than false, in any letter case, counts as success; a
                // missing value throws on ToUpper and ends in the catch like a refusal.
                if (objRes.success.ToUpper() == "FALSE")
                    throw new Exception("The service refused the CSR.");
                // Backslashes are stripped from cerpath, and the part after the last '/' names the
                // saved file, e.g. a/b/123.cer is saved as 123.cer in the chosen folder.
                string url = objRes.message.cerpath.Replace("\\", "");
                string strCERFile = Path.Combine(txtCERPath.Text, url.Split('/')[url.Split('/').Length - 1]);
                using (WebClient client = new WebClient())
                    client.DownloadFile(url, strCERFile);
                outputstring += "2. Document Signer certificate file downloaded successfully in your local system. Location is " + strCERFile + "\r\n";
                ut.LogError("6.0 DOCUMENT SIGNER CERTIFICATE file downloaded successfully in your local system. Location is " + strCERFile);
                frmDocPfx.SucessAPI(RestURL, Program.APPNo, outputstring, 0);
                Program.dtoDSCRow = null;
                MessageBox.Show("DOCUMENT SIGNER CERTIFICATE downloaded successfully." + "\r\nLocation is " + strCERFile, "DOWNLOAD INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return true;
            }
            catch (Exception ex)
            {
                // Failures from reading the CSR through the post, parse or download all land here;
                // the reason joins the step text sent through DSCFailedAPI.
                outputstring += "Dear " + Program.UserName + ",\r\nDocument Signer Certificate Failed to download - " + ex.Message + ".\r\n";
                ut.LogError("Dear " + Program.UserName + ",\r\nDocument Signer Certificate file Failed to download - " + ex.Message);
                frmDocPfx.DSCFailedAPI(RestURL, Program.APPNo, outputstring, 0);
                MessageBox.Show("Dear " + Program.UserName + ",\r\nDOCUMENT SIGNER CERTIFICATE Failed to download. "
                + "\r\nPlease check details and try again...", " DOWNLOAD INFORMATION ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// "close" button controls behaviour
        /// </summary>
        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// "browse" button of the CSR file
        /// </summary>
        private void BtnCSRBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "CSR files (*.csr;*.req;*.pem)|*.csr;*.req;*.pem|All files (*.*)|*.*";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
                this.txtCSRPath.Text = openFileDialog1.FileName;
        }
        /// <summary>
        /// "browse" button of the folder
        /// </summary>
        private void BtnDirBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.ShowNewFolderButton = true;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                this.txtCERPath.Text = folderBrowserDialog1.SelectedPath;
                // Logged as step 5.1; DownloadCER adds 5.4 and 6.0 to the same day's log.
                ut.LogError("5.1  Application Id :" + Program.APPNo + "  CER FilePath :" + txtCERPath.Text);
            }
        }
        /// <summary>
        ///  A new download starts unset
        /// </summary>
        private void frmDocCER_Load(object sender, EventArgs e)
        {
            // Resets state so the step numbering starts again from 1 and DOCFlag stays false until
            // a download succeeds.
            DOCFlag = false;
            outputstring = "\r\n";
        }
    }
}
