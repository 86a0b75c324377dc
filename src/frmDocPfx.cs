/*
 * Collects a destination folder and a password typed twice, then fetches a document signer
 * certificate from a REST service and saves it there as a .pfx file. Clicking the OTP button
 * validates the inputs and runs DSCGen, which posts to getissuanceinfo and then to
 * downloadDocumentSigner, downloads the file at the returned path, and finally posts a completion
 * or failure report carrying the step log held in outputstring. The Load handler copies the
 * application number and challenge code from Program into static fields, and the requests read
 * those fields. The static RespCode value set just before each report is the code that report
 * sends. Each request shows a modal progress dialog on its own thread: StartProgress opens it and
 * CloseProgress closes it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Configuration;

namespace IxbeVik
{
    public partial class frmDocPfx : Form
    {
        /// <summary>
        ///  Global Variables declarion
        /// </summary>
        private static string ApplicationNo = "";
        /// <summary>
        /// Static like ApplicationNo, so both values are shared by every instance of this form;
        /// frmDocPfx_Load refills them from Program each time a form loads.
        /// </summary>
        private static string ChallengeCode = "";
        /// <summary>
        /// Starts empty and is replaced by the common name returned by getissuanceinfo, which the
        /// error messages in DSCGen then use to greet the user.
        /// </summary>
        public static string UserName = "";
        public string strVal;
        private frmProgress objfrmShowProgress;
        /// <summary>
        /// Step log for one run: each stage appends a numbered line, and the whole text is sent as
        /// the logs field of the completion or failure report.
        /// </summary>
        private string outputstring = "\r\n";
        private ParamIssuance IssunceParams = new ParamIssuance();
        private ParamResponse ServerParams = new ParamResponse();
        private EncrResponce EncrRep = new EncrResponce();
        /// <summary>
        /// string.Concat turns a missing setting into an empty string, which leaves only
        /// "/Dscutility/" as the prefix; with a setting of "base" the issuance call posts to
        /// "base/Dscutility/getissuanceinfo".
        /// </summary>
        private string RestURL = string.Concat(ConfigurationManager.AppSettings["RestURL"], "/Dscutility/");
        private string APIUrl = string.Empty;
        /// <summary>
        /// Holds only the extension until DSCGen replaces it with "XTCert" plus the application
        /// number, which happens before any download is attempted.
        /// </summary>
        private string PfxCertFileName = ".pfx";
        private string UserEmail = string.Empty;
        /// <summary>
        /// Password chosen on the form, sent as certpass with the download request.
        /// </summary>
        private string P12Certpwd = string.Empty;
        /// <summary>
        /// Destination folder; the downloaded file is written to this folder joined to
        /// PfxCertFileName by a forward slash.
        /// </summary>
        private string SysP12FilePath = string.Empty;
        /// <summary>
        /// Static because the static report methods read it: DSCGen sets 9 at the start, and
        /// DocSigneCert sets 6 before a failure report and 1 before a success report.
        /// </summary>
        private static int RespCode = 0;
        private Utility ut = new Utility();
        /// <summary>
        /// Set only by the folder browser; the download reads the text box instead, so a path typed
        /// by hand is accepted too.
        /// </summary>
        public string P12FilePath = "";

        /// <summary>
        ///  Contructor Initialization
        /// </summary>
        public frmDocPfx()
        {
            InitializeComponent();
            // The path panel is hidden in the designer layout and made visible here for every
            // instance.
            PnlUser.Visible = true;
        }
        /// <summary>
        ///  Validates the inputs and starts the document signer certificate download
        /// </summary>
        private void BtnOtp_Click(object sender, EventArgs e)
        {
            try
            {
                // The folder is checked first, so an empty path ends the click before any password
                // check.
                if (string.IsNullOrEmpty(txtPFXPath.Text))
                {
                    MessageBox.Show("Dear " + Program.UserName.ToString() + "," + "\r\nPlease select download location in your local System.", "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                this.SysP12FilePath = this.txtPFXPath.Text;
            }
            catch (Exception ex)
            {
                throw new Exception("An error has occured: " + ex.Message);
            }
            // The checks compare trimmed text, so a password made only of spaces counts as empty,
            // while the password that is later stored keeps its spaces.
            if (string.IsNullOrEmpty(txtNewPFX.Text.Trim()))
            {
                MessageBox.Show("Dear " + Program.UserName.ToString() + "," + "\r\nPlease Set Password.", "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (string.IsNullOrEmpty(txtConfirmPFX.Text.Trim()))
            {
                MessageBox.Show("Dear " + Program.UserName.ToString() + "," + "\r\nPlease enter Confirm Password.", "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (txtNewPFX.Text.Trim() != txtConfirmPFX.Text.Trim())
            {
                MessageBox.Show("Dear " + Program.UserName.ToString() + "," + "\r\nConfirm Password not match." + "\r\n Please try again. ", "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (!string.IsNullOrEmpty(txtNewPFX.Text))
            {
                // The untrimmed text is kept, so leading or trailing spaces become part of the
                // certificate password sent to the service.
                this.P12Certpwd = txtNewPFX.Text;
                this.DSCGen();
                // DSCGen handles its own failures, so the form is closed after it returns whether
                // or not the download succeeded.
                this.BtnOtp.DialogResult = DialogResult.OK;
                Close();
            }
            else { }
        }
        /// <summary>
        /// "close" button controls behaviour
        /// </summary>
        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// "browse" button controls behaviour
        /// </summary>
        private void BtnDirBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens at a fixed folder, and only an OK result changes the path, so
            // cancelling keeps whatever path was already in the box.
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.ShowNewFolderButton = true;
            folderBrowserDialog1.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog1.SelectedPath = @"C:\LanreTraLogs\"; ;
            DialogResult result1 = folderBrowserDialog1.ShowDialog();
            if (result1 == DialogResult.OK)
            {
                this.P12FilePath = folderBrowserDialog1.SelectedPath;
                this.txtPFXPath.Text = P12FilePath;
                // ut.LogError is used here as the general step log; it records the chosen folder
                // with the application number.
                ut.LogError("5.1  Application Id :" + Program.APPNo + "  P12 FilePath :" + txtPFXPath.Text.ToString());
            }
        }
        /// <summary>
        /// The Method for Get URL API Details
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonContent"></param>
        /// <returns></returns>
        public static string POST(string url, string jsonContent)
        {
            // Used by both service calls: it sends jsonContent as a UTF-8 JSON body and returns
            // the trimmed response text. GetResponse throws a WebException for error status codes,
            // so a server error surfaces as an exception rather than as a return value.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";

            var data = new UTF8Encoding().GetBytes(jsonContent);

            // ContentLength is the byte count, not the character count; the two differ whenever
            // the JSON holds multibyte characters.
            httpWebRequest.ContentLength = data.Length;
            httpWebRequest.ContentType = "application/json";

            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                var lstream = new StreamReader(response.GetResponseStream());
                string streamRead = lstream.ReadToEnd().Trim();
                lstream.Close();
                return streamRead;
            }
        }
        /// <summary>
        /// Public Method for Success Responce
        /// </summary>
        /// <param name="url"></param>
        /// <param name="ApplicationNo"></param>
        /// <param name="Logs"></param>
        /// <param name="Ckaid_Ren"></param>
        /// <returns></returns>
        public static string SucessAPI(string url, string ApplicationNo, string Logs, int Ckaid_Ren)
        {
            // Reports a finished download by posting the application number, the step log and the
            // current static RespCode as JSON; the token fields hold fixed values for a download
            // to the local system. Callers ignore the returned text.
            string APIUrl = url + "getdscdownloadcomplete";
            AppID Forlogs = new AppID();
            Forlogs.applicationid = ApplicationNo;
            Forlogs.token_serial_no = "0";
            Forlogs.token_name = "U-In Local System";
            Forlogs.logs = Logs;
            Forlogs.KeyID = Ckaid_Ren;
            Forlogs.CerStep = 0;
            Forlogs.ResponseCode = RespCode;
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string jsonContent = serializer.Serialize(Forlogs);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(APIUrl);
            httpWebRequest.Method = "POST";

            var data = new UTF8Encoding().GetBytes(jsonContent);

            httpWebRequest.ContentLength = data.Length;
            httpWebRequest.ContentType = "application/json";

            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                var lstream = new StreamReader(response.GetResponseStream());
                string streamRead = lstream.ReadToEnd().Trim();
                lstream.Close();
                return streamRead;
            }
        }
        /// <summary>
        ///  Public Method for Failed Responce
        /// </summary>
        /// <param name="url"></param>
        /// <param name="ApplicationNo"></param>
        /// <param name="Logs"></param>
        /// <param name="Ckaid_Ren"></param>
        /// <returns></returns>
        public static string DSCFailedAPI(string url, string ApplicationNo, string Logs, int Ckaid_Ren)
        {
            // Same as SucessAPI except for the endpoint, which here ends with a slash. The
            // response code it sends is whatever RespCode holds at call time: 6 from DocSigneCert,
            // or, on the exception path in DSCGen, 9 unless DocSigneCert had already set its own
            // code.
            string APIUrl = url + "getdscdownloadfailed/";
            AppID Forlogs = new AppID();
            Forlogs.applicationid = ApplicationNo;
            Forlogs.token_serial_no = "0";
            Forlogs.token_name = "U-In Local System";
            Forlogs.logs = Logs;
            Forlogs.KeyID = Ckaid_Ren;
            Forlogs.CerStep = 0;
            Forlogs.ResponseCode = RespCode;
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string jsonContent = serializer.Serialize(Forlogs);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(APIUrl);
            httpWebRequest.Method = "POST";

            var data = new UTF8Encoding().GetBytes(jsonContent);

            httpWebRequest.ContentLength = data.Length;
            httpWebRequest.ContentType = "application/json";

            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                var lstream = new StreamReader(response.GetResponseStream());
                string streamRead = lstream.ReadToEnd().Trim();
                lstream.Close();
                return streamRead;
            }
        }

        /// <summary>
        ///  Private Method for Getissuanceinfo API
        /// </summary>
        /// <returns></returns>
        private bool IsIssuanceinfoAPI()
        {
            // Must run before DocSignerp12API, because it fills IssunceParams, whose common name
            // appears in the download's error message, and it sets the user name shown in later
            // messages.
            APIUrl = RestURL + "getissuanceinfo";

            TokenNo request = new TokenNo();
            request.Application_id = ApplicationNo;
            request.Challenge_Code = ChallengeCode;
            request.ResponseCode = RespCode;
            request.CertTypeEx = "p10";

            // The progress dialog is closed only after the response has been parsed; if POST
            // throws, the dialog stays open until DSCGen's handler closes it.
            StartProgress("Loading...");
            // Gives the progress thread 50 ms to start before the blocking request; CloseProgress
            // still waits for the dialog's handle if it is not ready yet.
            Thread.Sleep(50);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string jsonString = serializer.Serialize(request);
            string response = POST(APIUrl, jsonString);
            JavaScriptSerializer deserializer = new JavaScriptSerializer();
            IssunceParams = deserializer.Deserialize<ParamIssuance>(response);

            CloseProgress();
            // Only a success value of "false", in any letter case, counts as failure; any other
            // value is taken as success.
            if (IssunceParams.success.ToUpper() == "FALSE")
            {
                ut.LogError("5.3 Dear " + IssunceParams.message.commonName.ToString() + ", Your issunce mode API status is -fail\r\n");
                outputstring = outputstring + "2. Dear " + IssunceParams.message.commonName.ToString() + ", Your issunce mode API status is -fail\r\n";
                MessageBox.Show("Dear subscriber " + IssunceParams.message.commonName.ToString() + "\r\n", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            else
            {
                // On success the user name is updated only when a common name came back, and the
                // method returns true either way.
                if (!string.IsNullOrEmpty(IssunceParams.message.commonName.ToString()))
                {
                    UserName = IssunceParams.message.commonName.ToString();
                    Program.UserName = UserName;
                    ut.LogError("5.3 Dear " + IssunceParams.message.commonName.ToString() + " for " + IssunceParams.message.CertType.ToString() + " Certificate, Your issunce mode API status is - success");
                    outputstring = outputstring + "2. Dear " + IssunceParams.message.commonName.ToString() + " for " + IssunceParams.message.CertType.ToString() + " Certificate, Your issunce mode API status is - success\r\n";
                }
                return true;
            }

        }
        /// <summary>
        ///  Document Signe Dscutility p12 downloaded
        /// </summary>
        /// <returns></returns>
        private bool DocSignerp12API()
        {
            // Sends the application number, challenge code, chosen password and Program.CertYear;
            // the reply carries a status and, on success, a path to fetch the file from.
            APIUrl = RestURL + "downloadDocumentSigner";
            EncrPost request = new EncrPost();
            request.application_id = ApplicationNo;
            request.challenge_code = ChallengeCode;
            request.certpass = this.P12Certpwd;
            request.realeseyear = Program.CertYear;

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string jsonString = serializer.Serialize(request);
            StartProgress("Please Wait...");
            Thread.Sleep(50);
            string response = POST(APIUrl, jsonString);
            JavaScriptSerializer deserializer = new JavaScriptSerializer();
            EncrRep = new EncrResponce();
            EncrRep = deserializer.Deserialize<EncrResponce>(response);
            CloseProgress();
            // Same test as in the issuance call: only "false", in any case, means failure.
            if (EncrRep.status.ToUpper() == "FALSE")
            {
                ut.LogError("6.0  Get certificate API - " + EncrRep.message.ToString());
                outputstring = outputstring + "4.  Get certificate API - " + EncrRep.message.ToString() + "\r\n";
                MessageBox.Show("Dear subscriber " + IssunceParams.message.commonName.ToString() + "\r\n  " + EncrRep.message.ToString() + "\r\n", "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;   
            }
            else
            {
                // An empty path skips the download but still returns true, so DocSigneCert sends
                // the success report without any file having been written.
                if (!string.IsNullOrEmpty(EncrRep.path))
                {
                    // Every backslash is stripped before the value is used as a download URL.
                    string downloadUrl = EncrRep.path.Replace(@"\", "");
                    using (WebClient client = new WebClient())
                    {
                        // For a folder C:\Certs and application number 123, the file is saved as
                        // C:\Certs/XTCert123.pfx, and Windows accepts the mixed separators. A
                        // failed download throws, and the exception reaches DSCGen's handler.
                        client.DownloadFile(downloadUrl, SysP12FilePath + "/" + PfxCertFileName);
                        outputstring = outputstring + "\r\n4.  Document Signe Certificate downloaded successfully in your local system. Location is " + SysP12FilePath;
                        MessageBox.Show("DOCUMENT SIGNE CERTIFICATE downloaded successfully." + "\r\nLocation is " + SysP12FilePath + "/" + PfxCertFileName, "DOWNLOAD INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        ut.LogError("6.0 DOCUMENT SIGNE CERTIFICATE downloaded successfully in your local system. Location is " + SysP12FilePath + "/" + PfxCertFileName);
                        ut.LogError("");
                    }
                }

                return true;
            }
        }
        /// <summary>
        /// Downloads the data at the given URL
        /// </summary>
        /// <param name="absoluteUrl"></param>
        /// <returns></returns>
        static byte[] DownloadFile(string absoluteUrl)
        {
            // Reads the whole response body into memory and returns it as one array.
            using (WebClient client = new WebClient())
            {
                return client.DownloadData(absoluteUrl);
            }
        }
        /// <summary>
        /// DocSigne Certificate
        /// </summary>
        private void DocSigneCert()
        {
            // Each outcome sends exactly one report; if the download throws, both reports are
            // skipped here and DSCGen's handler sends the failure report instead.
            ut.LogError("5.4 Document Signer certificate process has started.");
            outputstring += "3. Document Signer certificate process has started.\r\n";
            if (!this.DocSignerp12API())
            {
                RespCode = 6;
                DSCFailedAPI(RestURL, ApplicationNo, outputstring, 0);
            }
            else
            {
                RespCode = 1;
                SucessAPI(RestURL, ApplicationNo, outputstring, 0);
                // Cleared only after the success report has been sent without throwing.
                Program.dtoDSCRow = null;
            }
        }
        /// <summary>
        /// Document signer certificate issuance and download
        /// </summary>
        private void DSCGen()
        {
            try
            {
                // ServicePointManager settings apply to the whole process, so they also affect
                // connections made later elsewhere in the application; only TLS 1.1 and 1.2 are
                // offered.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ut.LogError("5.2 Get Application Id :" + Program.APPNo + " Issuance process initiated.");
                outputstring = outputstring + "1. Get Application Id: " + Program.APPNo + " process initiated.\r\n";
                // A failure report carries 9 if an exception occurs before DocSigneCert sets its
                // own code.
                RespCode = 9;

                // A failed issuance call returns here after the user has been told, and no failure
                // report is sent for it.
                if (!this.IsIssuanceinfoAPI())
                    return;

                // Must be set before DocSigneCert, because the download uses it as the target file
                // name.
                PfxCertFileName = "XTCert" + Program.APPNo + ".pfx";
                this.DocSigneCert();
            }
            catch (Exception ex)
            {
                // The exception message is added to the step log so that the failure report
                // carries it; UserName is still empty if the issuance call had not yet succeeded.
                outputstring = outputstring + "Dear " + UserName + ",\r\nDocument Signer Certificate Failed to download - " + ex.Message + ".\r\n";
                ut.LogError("Dear " + UserName + ",\r\nDocument Signer Certificate Failed to download");
                ut.LogError("");
                // A request that threw may have left its progress dialog open.
                CloseProgress();
                // The report goes to the same service, so it may fail too.
                try
                {
                    DSCFailedAPI(RestURL, ApplicationNo, outputstring, 0);
                }
                catch { }
                MessageBox.Show("Dear " + UserName + ",\r\nDOCUMENT SIGNER CERTIFICATE Failed to download. "
                + "\r\nPlease check details and try again...", " DOWNLOAD INFORMATION ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        ///  Global Variables initalization
        /// </summary>
        private void frmDocPfx_Load(object sender, EventArgs e)
        {
            // The request methods read these static copies rather than Program, so values changed
            // in Program after load are not seen until a form loads again.
            ApplicationNo = Program.APPNo;
            ChallengeCode = Program.ChCode;
        }
        # region " Progress related methods"
        /// <summary>
        /// Creates a new dialog for each request and hands it to ShowProgress; the field holds that
        /// dialog until CloseProgress clears it.
        /// </summary>
        private void StartProgress(string strStatusText)
        {

            objfrmShowProgress = new frmProgress();
            objfrmShowProgress.strStatus = strStatusText;

            ShowProgress();
        }

        private void CloseProgress()
        {
            try
            {
                // Invoke needs the dialog's handle, so this waits until the progress thread has
                // made it. The field is cleared once the dialog is closed, and a later call finds
                // nothing to close.
                while (!objfrmShowProgress.IsHandleCreated)
                    Thread.Sleep(50);
                // Close runs on the thread that owns the dialog, which ends its ShowDialog call
                // and lets that thread finish.
                objfrmShowProgress.Invoke(new System.Action(objfrmShowProgress.Close));
                objfrmShowProgress = null;
            }
            catch { }
        }

        private void ShowProgress()
        {
            try
            {
                // Called first on the UI thread, where InvokeRequired is false, so it starts a new
                // thread that re-enters this method. On that thread InvokeRequired is true, so the
                // dialog is shown modally there and blocks that thread instead of the UI thread.
                if (this.InvokeRequired)

                    try
                    {
                        objfrmShowProgress.ShowDialog();
                    }
                    catch (Exception)
                    {
                    }
                else
                {
                    Thread tr = new Thread(new ThreadStart(ShowProgress));
                    // A foreground thread, so the process does not exit while the dialog is still
                    // open.
                    tr.IsBackground = false;
                    tr.Start();
                }
            }

            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
        }

        # endregion
    }
}
