/*
 * Lists pending certificate applications in a grid and, when the download icon in a row is
 * clicked, runs the download flow for that row. Rows come from a POST to the service for user type
 * "U", or from Program.dtoDSCRow for any other type. The click handler copies row cells into
 * static Program fields, which serve as the shared state read by the year requests and the
 * download dialogs. SetCertYear must succeed before any dialog opens: it fetches the release
 * years, lets the user pick when there are several, and posts the chosen year. After a dispatched
 * download, GridLoad rebinds the list. Every request goes through the synchronous POST on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using IxbeVik.Models;
namespace IxbeVik
{
    public class frmDSCList : System.Windows.Forms.Form
    {
        private System.Windows.Forms.DataGridView dataGridDSCList;
        private System.Windows.Forms.Label LblTitle;
        /// <summary>
        /// Holds at most one progress form. StartProgress creates it only when the field is null or
        /// disposed, and CloseProgress sets it back to null so the next start builds a fresh one.
        /// </summary>
        private frmProgress objfrmShowProgress;
        /// <summary>
        /// Built once, when the form is constructed. If the RestURL setting is absent, the
        /// concatenation still yields "/Dscbulk/", because C# treats a null string operand as
        /// empty.
        /// </summary>
        private string RestURL = ConfigurationManager.AppSettings["RestURL"] + "/Dscbulk/";
        /// <summary>
        /// Each request method overwrites this before its POST, so it only ever holds the endpoint
        /// of the latest call.
        /// </summary>
        private string APIListURL = string.Empty;
        private Utility ut = new Utility();
        /// <summary>
        /// The three download dialogs are created once with the list form and reused. A form closed
        /// after ShowDialog is hidden rather than disposed, so each row click can show the same
        /// instance again, and its result flag reflects the latest run.
        /// </summary>
        private IxbeVik.Mainfrm mndfrm = new Mainfrm();
        private frmDocPfx docfrm = new frmDocPfx();
        private frmDocCER docderfrm = new frmDocCER();
        private IxbeVik.frmChkToken CkhTokenfrm = new IxbeVik.frmChkToken();
        /// <summary>
        /// Rows bound to the grid. For user type "U" each list response replaces it; otherwise it
        /// is assigned Program.dtoDSCRow, which is the same object, not a copy.
        /// </summary>
        private dtoDSCList ObjDSCList = new dtoDSCList();
        /// <summary>
        /// Latest release-year response. SetCertYear reads its years string right after
        /// GetRealeseYearAPI fills it.
        /// </summary>
        private IxbeVik.Models.ApplicantResult ObjYear = new IxbeVik.Models.ApplicantResult();
        public frmDSCList() { InitializeComponent(); }
        private void setInitialValues()
        {
            try { }
            catch { }
        }
        private void frmDSCList_Load(object sender, EventArgs e)
        {
            // In both branches the layout step runs afterwards and handles a null list itself.
            if (Program.UserType == "U") CallDSCListAPI();
            else
            {
                ObjDSCList = null;
                ObjDSCList = Program.dtoDSCRow;
            }
            InitializeDataGridViewColumns();
        }
        /// <summary>
        /// Sends jsonContent as UTF-8 JSON and returns the trimmed response body. ContentLength is
        /// the byte count rather than the character count, so non-ASCII text is sent in full.
        /// HttpWebRequest throws WebException on an error status or a connection failure, and that
        /// exception reaches the caller unchanged.
        /// </summary>
        public static string POST(string url, string jsonContent)
        {
            var webRequest = System.Net.WebRequest.Create(url);
            var request = (System.Net.HttpWebRequest)webRequest;
            request.Method = "POST";
            UTF8Encoding encoding = new UTF8Encoding();
            var bytes = encoding.GetBytes(jsonContent);
            request.ContentLength = bytes.Length;
            request.ContentType = "application/json";
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            using (var response = (System.Net.HttpWebResponse)request.GetResponse())
            {
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string result = sr.ReadToEnd().Trim();
                sr.Close();
                return result;
            }
        }
        /// <summary>
        /// Posts the login id and replaces ObjDSCList with the deserialised response, which both
        /// grid layouts then bind. It returns true only when the status is true and at least one
        /// row came back. A status of false still leaves the response object in ObjDSCList.
        /// </summary>
        private bool CallDSCListAPI()
        {
            bool blnRet = false;
            APIListURL = RestURL + "/pendingdsclist";
            IxbeVik.Models.RADSC objRe = new IxbeVik.Models.RADSC();
            objRe.loginid = Program.loginid;
            JavaScriptSerializer js = new JavaScriptSerializer();
            var json = js.Serialize(objRe);
            var resultContent = POST(APIListURL, json);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            ObjDSCList = serializer.Deserialize<IxbeVik.Models.dtoDSCList>(resultContent);
            if (ObjDSCList.status == true)
            {
                ut.LogError("00. DSC List API Status:" + ObjDSCList.status.ToString());
                if (ObjDSCList._LstDSCList.Count > 0)
                {
                    ut.LogError("00. Applicant data find. record count is " + ObjDSCList._LstDSCList.Count.ToString());
                    blnRet = true;
                }
                else
                {
                    ut.LogError("00. Applicant data not found. record count is " + ObjDSCList._LstDSCList.Count.ToString());
                    blnRet = false;
                }
            }
            else
            {
                ut.LogError("00. DSC List API Status:" + ObjDSCList.status.ToString());
                blnRet = true;
            }
            return blnRet;
        }
        /// <summary>
        /// Posts the application id and challenge code copied from the clicked row, and stores the
        /// response in ObjYear. Success is a case-insensitive match of msg against "SUCCESS", and a
        /// true result also needs a non-empty years string. Any exception, including a null msg,
        /// propagates to SetCertYear.
        /// </summary>
        private bool GetRealeseYearAPI()
        {
            bool blnRet = false;
            APIListURL = RestURL + "GetRealeseYear";
            IxbeVik.Models.Applicant objRe = new IxbeVik.Models.Applicant();
            objRe.Application_id = Program.APPNo;
            objRe.Challenge_Code = Program.ChCode;
            JavaScriptSerializer js = new JavaScriptSerializer();
            var json = js.Serialize(objRe);
            var resultContent = POST(APIListURL, json);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            ObjYear = serializer.Deserialize<IxbeVik.Models.ApplicantResult>(resultContent);
            if (ObjYear.msg.ToUpper() == "SUCCESS")
            {
                ut.LogError("2.0 Release Year API -" + ObjYear.msg.ToString());
                if (!string.IsNullOrEmpty(ObjYear.years)) blnRet = true;
                else
                {
                    ut.LogError("2.0 Release Year API Years is -" + ObjYear.years);
                    blnRet = false;
                }
            }
            else
            {
                ut.LogError("2.0 Release Year API -" + ObjYear.msg.ToString());
                blnRet = false;
            }
            return blnRet;
        }
        /// <summary>
        /// Sends the application id, challenge code and the chosen Program.CertYear. On a false
        /// status it shows the service's msg in a modal box before returning false, so the caller
        /// does not need to show its own message.
        /// </summary>
        private bool UpdateRealeseYearAPI()
        {
            bool blnRet = false;
            APIListURL = RestURL + "/update_proc_pkid";
            IxbeVik.Models.ApplicantYear objRe = new IxbeVik.Models.ApplicantYear();
            objRe.Application_id = Program.APPNo;
            objRe.Challenge_Code = Program.ChCode;
            objRe.Year = Program.CertYear;
            JavaScriptSerializer js = new JavaScriptSerializer();
            var json = js.Serialize(objRe);
            var resultContent = POST(APIListURL, json);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            IxbeVik.Models.ApplicantYearResult ObjResult = new IxbeVik.Models.ApplicantYearResult();
            ObjResult = serializer.Deserialize<IxbeVik.Models.ApplicantYearResult>(resultContent);
            if (ObjResult.status == true)
            {
                ut.LogError("3.0 Update proc API Status -" + ObjResult.msg.ToString());
                blnRet = true;
            }
            else
            {
                ut.LogError("3.0 Update proc API Status -" + ObjResult.msg.ToString());
                System.Windows.Forms.MessageBox.Show("Dear subscriber " + ObjResult.msg.ToString() + "\r\n", "LOGIN INFORMATION", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                blnRet = false;
            }
            return blnRet;
        }
        /// <summary>
        /// First layout after load. Data columns 0 to 11 follow the bound DSCList properties. The
        /// download image column is then inserted at index 0, the layout GridLoad and the click
        /// handler use.
        /// </summary>
        private void InitializeDataGridViewColumns()
        {
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            // Clearing and unbinding first means every data column is regenerated from the DSCList
            // properties when the list is bound again.
            dataGridDSCList.Columns.Clear();
            dataGridDSCList.DataSource = null;
            dataGridDSCList.Visible = true;
            if (ObjDSCList != null)
            {
                List<DSCList> dataList = ObjDSCList._LstDSCList;
                // Binding generates one column per DSCList property, in property order, and the
                // index-based headers below depend on that order.
                dataGridDSCList.DataSource = dataList;
                dataGridDSCList.AllowUserToAddRows = false;
                dataGridDSCList.AutoSize = false;
                dataGridDSCList.RowHeadersVisible = false;
                dataGridDSCList.RowTemplate.Height = 35;
                dataGridDSCList.RowHeadersDefaultCellStyle.SelectionBackColor = Color.Black;
                dataGridDSCList.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells);
                dataGridDSCList.Columns[0].HeaderText = "Application Id";
                dataGridDSCList.Columns[0].Width = 50;
                dataGridDSCList.Columns[1].HeaderText = "  Name  ";
                dataGridDSCList.Columns[2].HeaderText = "Class of Certificate";
                dataGridDSCList.Columns[3].HeaderText = "User Type";
                dataGridDSCList.Columns[3].Width = 85;
                dataGridDSCList.Columns[4].HeaderText = "Usage Type";
                dataGridDSCList.Columns[4].Width = 95;
                dataGridDSCList.Columns[5].HeaderText = "Certificate Type";
                dataGridDSCList.Columns[5].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridDSCList.Columns[6].HeaderText = "Validity Year";
                dataGridDSCList.Columns[7].HeaderText = "Registration Date";
                dataGridDSCList.Columns[7].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridDSCList.Columns[8].HeaderText = "DSC Download Status";
                dataGridDSCList.Columns[9].HeaderText = "P12 Download Status";
                dataGridDSCList.Columns[10].HeaderText = "Challenge Code";
                dataGridDSCList.Columns[11].HeaderText = "Reissuance status";
                // The image column is inserted only after the headers are set. The header indexes
                // above are therefore pre-insertion indexes, while the Visible lines below use the
                // shifted ones: data columns 8 to 11 become 9 to 12.
                DataGridViewImageColumn imgDwnColumn = new DataGridViewImageColumn();
                Image img = IxbeVik.Properties.Resources.DwnPNG;
                imgDwnColumn.Image = img;
                imgDwnColumn.ImageLayout = DataGridViewImageCellLayout.Normal;
                dataGridDSCList.Columns.Insert(0, imgDwnColumn);
                imgDwnColumn.DisplayIndex = 0;
                // Hidden columns keep their values, so the click handler can still read both
                // download statuses and the challenge code from them.
                dataGridDSCList.Columns[9].Visible = false;
                dataGridDSCList.Columns[10].Visible = false;
                dataGridDSCList.Columns[11].Visible = false;
                dataGridDSCList.Columns[12].Visible = false;
                // Set last, so it stretches every column left at the default size mode across the
                // grid width; columns 6 and 8 keep their AllCells sizing.
                dataGridDSCList.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            }
            else System.Windows.Forms.MessageBox.Show("Dear " + Program.emaiid + ", Record not found.\r\n", "LOGIN INFORMATION", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }
        /// <summary>
        /// Reloads the list after a click. It sets DataSource to null and binds again without
        /// clearing columns, so the manually inserted image column stays at index 0 and the
        /// regenerated data columns follow from 1. That is why every header index here is one
        /// higher than in the first layout.
        /// </summary>
        private void GridLoad()
        {
            if (Program.UserType == "U") CallDSCListAPI();
            else
            {
                ObjDSCList = null;
                ObjDSCList = Program.dtoDSCRow;
            }
            // For users other than "U", Program.dtoDSCRow is read again, so the reload shows
            // whatever that shared object holds now.
            if (ObjDSCList != null)
            {
                dataGridDSCList.Visible = true;
                dataGridDSCList.DataSource = null;
                List<DSCList> dataList = ObjDSCList._LstDSCList;
                dataGridDSCList.DataSource = dataList;
                // Index 0 is the image column, so it gets an empty header.
                dataGridDSCList.Columns[0].HeaderText = "";
                dataGridDSCList.Columns[0].Width = 60;
                dataGridDSCList.Columns[1].HeaderText = "Application Id";
                dataGridDSCList.Columns[1].Width = 80;
                dataGridDSCList.Columns[2].HeaderText = "  Name  ";
                dataGridDSCList.Columns[3].HeaderText = "Class of Certificate";
                dataGridDSCList.Columns[4].HeaderText = "User Type";
                dataGridDSCList.Columns[4].Width = 85;
                dataGridDSCList.Columns[5].HeaderText = "Usage Type";
                dataGridDSCList.Columns[5].Width = 95;
                dataGridDSCList.Columns[6].HeaderText = "Certificate Type";
                dataGridDSCList.Columns[6].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridDSCList.Columns[7].HeaderText = "Validity Year";
                dataGridDSCList.Columns[8].HeaderText = "Registration Date";
                dataGridDSCList.Columns[8].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridDSCList.Columns[9].HeaderText = "DSC Download Status";
                dataGridDSCList.Columns[10].HeaderText = "P12 Download Status";
                dataGridDSCList.Columns[11].HeaderText = "Challenge Code";
                dataGridDSCList.Columns[12].HeaderText = "Reissuance status";
                dataGridDSCList.Columns[9].Visible = false;
                dataGridDSCList.Columns[10].Visible = false;
                dataGridDSCList.Columns[11].Visible = false;
                dataGridDSCList.Columns[12].Visible = false;
            }
            else { dataGridDSCList.DataSource = null; }
        }
        /// <summary>
        /// Acts only on clicks in the download image column. The Program fields are reset first, so
        /// a header click, whose row index is -1, leaves no values from an earlier row behind.
        /// </summary>
        private void dataGridDSCList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                Program.APPNo = "0";
                Program.ChCode = "";
                Program.UsageType = "";
                Program.CertType = "";
                Program.DSCDwnStatus = "";
                Program.P12DwnStatus = "";
                if (e.RowIndex >= 0)
                {
                    // Selecting the clicked row highlights which application is being processed
                    // while the dialogs are open.
                    DataGridViewRow row = this.dataGridDSCList.Rows[e.RowIndex];
                    row.Selected = true;
                    // These cell indexes follow the shifted layout from GridLoad: 1 Application
                    // Id, 3 class, 5 usage, 6 certificate type, 9 and 10 download statuses, 11
                    // challenge code.
                    Program.APPNo = row.Cells[1].Value.ToString();
                    Program.certClass = row.Cells[3].Value.ToString();
                    Program.UsageType = row.Cells[5].Value.ToString();
                    Program.CertType = row.Cells[6].Value.ToString();
                    Program.ChCode = row.Cells[11].Value.ToString();
                    Program.DSCDwnStatus = row.Cells[9].Value.ToString();
                    Program.P12DwnStatus = row.Cells[10].Value.ToString();
                    string Strmsg = "";
                    if (Program.UsageType.ToUpper().Trim() == "DOCUMENT SIGNER") Strmsg = "Please make sure you have process DOCUMENT SIGNER.";
                    else
                    {
                        if (Program.DSCDwnStatus == "0" && Program.CertType != "Encryption") Strmsg = "Please ensure that a valid USB token (e.g., ePass2003, ProxKey, mToken, etc.) is properly connected to the USB port.";
                        else Strmsg = "Are you sure you want to proceed with downloading the encryption certificate?";
                    }
                    // The year lookup and update run before any dialog. When SetCertYear returns
                    // false, nothing is downloaded and the grid is not reloaded.
                    if (!SetCertYear()) return;
                    ut.LogError("4.2 Your Application Id:" + Program.APPNo + "  is processed to " + Program.CertYear.ToString() + " Time: " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    // DOCUMENT SIGNER rows go to a file download with no token check: PFX for
                    // CLASS 2 and CER for any other class. Every other usage type goes to the
                    // token download.
                    if (Program.UsageType.ToUpper().Trim() == "DOCUMENT SIGNER")
                    {
                        #region DOCUMENT SIGNER
                        if (Program.certClass.ToUpper().Trim() == "CLASS 2") DownLoadPFX();
                        else DownLoadCER();
                        #endregion
                    }
                    else
                    {
                        // Example: a row with DSC status "1", or with certificate type
                        // "Encryption", asks first. Yes requires a valid token before DownLoadDSC;
                        // No sets TokenShortCode to "A" and downloads without a token check. Any
                        // other row always needs the token check.
                        if (Program.DSCDwnStatus == "1" || Program.CertType == "Encryption")
                        {
                            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Application Id :" + Program.APPNo + ",\r\n\r\nAre you sure you want to download the encryption certificate to your USB token?", "ENCRYPTION CERTIFICATE", System.Windows.Forms.MessageBoxButtons.YesNo);
                            if (dialogResult == DialogResult.Yes)
                            {
                                if (CheckToken())
                                    DownLoadDSC();
                            }
                            else
                            {
                                Program.TokenShortCode = "A"; DownLoadDSC();
                            }
                        }
                        else
                        {
                            if (CheckToken())
                            {
                                DownLoadDSC();
                            }
                        }
                    }
                    // Runs after every dispatched path, whatever the dialog returned, so the list
                    // reflects the service's current statuses.
                    GridLoad();
                }
            }
        }
        /// <summary>
        /// Shows the shared download dialog with this form as owner and returns its Downloaded
        /// flag. An exception while showing it yields false.
        /// </summary>
        private bool DownLoadDSC()
        {
            ut.LogError("6.0 Your Application ID:" + Program.APPNo + "  has been successfully initiated for the DSC process.");
            try
            {
                this.MdiParent = this.MdiParent;
                mndfrm.ShowDialog(this);
                return mndfrm.Downloaded;
            }
            catch { return false; }
        }
        /// <summary>
        /// Returns true once the dialog closes, whatever happened in it; only an exception gives
        /// false.
        /// </summary>
        private bool DownLoadPFX()
        {
            try
            {
                this.MdiParent = this.MdiParent;
                docfrm.ShowDialog();
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Returns the dialog's DOCFlag after it closes, or false if showing it throws.
        /// </summary>
        private bool DownLoadCER()
        {
            try
            {
                this.MdiParent = this.MdiParent;
                docderfrm.ShowDialog();
                return docderfrm.DOCFlag;
            }
            catch { return false; }
        }
        /// <summary>
        /// Opens a new token-check dialog on each call and returns its TokenValid flag; an
        /// exception yields false.
        /// </summary>
        private bool CheckToken()
        {
            try
            {
                this.MdiParent = this.MdiParent;
                frmChkToken objvalidToken = new frmChkToken();
                objvalidToken.ShowDialog();
                objvalidToken.Dispose();

                return objvalidToken.TokenValid;
            }
            catch { return false; }
        }
        /// <summary>
        /// Resolves Program.CertYear for the clicked row and records it with the service. Any
        /// exception from either request ends up in the catch below, which makes the result false.
        /// </summary>
        private bool SetCertYear()
        {
            bool blnRet = false;
            try
            {
                // The progress form is shown modelessly while the blocking POST runs on the UI
                // thread.
                StartProgress("Loading...");
                Thread.Sleep(50);
                GetRealeseYearAPI();
                CloseProgress();
                if (!string.IsNullOrEmpty(ObjYear.years))
                {
                    // Example: years "1,2" splits into two entries and opens the picker, while "2"
                    // gives one entry that becomes CertYear directly. Split keeps empty entries,
                    // so "2," also counts as two.
                    Program.years = ObjYear.years.Split(',');
                    if (Program.years.Count() > 1)
                    {
                        this.MdiParent = this.MdiParent;
                        // A modal picker, disposed as soon as it closes.
                        IxbeVik.frmCertType FrmCT = new frmCertType();
                        FrmCT.ShowDialog();
                        FrmCT.Dispose();
                    }
                    else Program.CertYear = Program.years[0];
                    blnRet = true;
                }
                else
                {
                    ut.LogError("3.0 Year API Status : " + ObjYear.years);
                    // The update must not send the year of an earlier row.
                    Program.CertYear = "";
                    blnRet = false;
                }
                // Cleared after use, so a later click starts with no leftover year list.
                Program.years = null;
                // The update runs on both branches, so a row with no years still posts an empty
                // year. A failed update overrides an earlier true result.
                if (!UpdateRealeseYearAPI())
                {
                    ut.LogError("3.1 Update Release Year API - Fail : " + ObjYear.years);
                    blnRet = false;
                }
                ut.LogError("3.1 Update Release Year " + Program.CertYear.ToString());
            }
            catch
            {
                // A failed year request must not leave its progress form open.
                CloseProgress();
                blnRet = false;
            }
            return blnRet;
        }
        /// <summary>
        /// Adds one column per listed DataGridViewColumn property: HeaderText read-only under the
        /// name "Column", the rest editable and named after their property.
        /// </summary>
        private void InitializeDataGridView()
        {
            this.AddReadOnlyColumn("HeaderText", "Column");
            this.AddColumn("AutoSizeMode");
            this.AddColumn("FillWeight");
            this.AddColumn("MinimumWidth");
            this.AddColumn("Width");
        }
        private void AddReadOnlyColumn(string dataPropertyName, string columnName)
        {
            this.AddColumn(typeof(DataGridViewColumn), dataPropertyName, true, columnName);
        }
        private void AddColumn(string dataPropertyName)
        {
            this.AddColumn(typeof(DataGridViewColumn), dataPropertyName, false, dataPropertyName);
        }
        /// <summary>
        /// Builds one bound column whose kind follows the property type: an enum gives a combo box
        /// listing its values, bool gives a check box, and any other type a text box. It throws
        /// ArgumentException for a missing property or one marked Browsable(false), before any
        /// column is added.
        /// </summary>
        private void AddColumn(Type type, string dataPropertyName, bool readOnly, string columnName)
        {
            PropertyInfo prop = type.GetProperty(dataPropertyName);
            if (prop == null)
            {
                throw new ArgumentException("No accessible " + dataPropertyName
                    + " property was found in the " + type.Name + " type.");
            }

            // Passing false for inherit reads only the attributes declared directly on the
            // property.
            BrowsableAttribute[] attrib = (BrowsableAttribute[])
                prop.GetCustomAttributes(typeof(BrowsableAttribute), false);
            if (attrib.Length > 0 && !attrib[0].Browsable)
            {
                throw new ArgumentException("The " + dataPropertyName
                    + " property has a Browsable(false) attribute, and therefore cannot be bound.");
            }

            DataGridViewColumn column;
            Type propType = prop.PropertyType;
            if (propType.IsEnum)
            {
                column = new DataGridViewComboBoxColumn();
                ((DataGridViewComboBoxColumn)column).DataSource = Enum.GetValues(propType);
            }
            else if (propType.Equals(typeof(bool)))
            {
                column = new DataGridViewCheckBoxColumn();
            }
            else
            {
                column = new DataGridViewTextBoxColumn();
            }

            column.ValueType = propType;
            column.Name = columnName;
            column.DataPropertyName = dataPropertyName;

            column.ReadOnly = readOnly;
            this.dataGridDSCList.Columns.Add(column);
        }
        /// <summary>
        /// For the column named TargetColumnName, int values 1 and 2 are displayed as words. Other
        /// values, and non-int cells, keep the default formatting.
        /// </summary>
        private void DataGridView1_CellFormatting(object sender,
    System.Windows.Forms.DataGridViewCellFormattingEventArgs e)
        {
            var dataGridView1 = (DataGridView)sender;
            if (dataGridView1.Columns[e.ColumnIndex].Name == "TargetColumnName" &&
                e.RowIndex >= 0 &&
                dataGridView1["TargetColumnName", e.RowIndex].Value is int)
            {
                switch ((int)dataGridView1["TargetColumnName", e.RowIndex].Value)
                {
                    case 1:
                        e.Value = "one";
                        e.FormattingApplied = true;
                        break;
                    case 2:
                        e.Value = "two";
                        e.FormattingApplied = true;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Progress
        /// </summary>
        private void StartProgress(string statusText)
        {
            // A form is created only when none is live, so a second call while one is showing
            // keeps the first status text.
            if (objfrmShowProgress == null || objfrmShowProgress.IsDisposed)
            {
                objfrmShowProgress = new frmProgress();
                objfrmShowProgress.strStatus = statusText;
                objfrmShowProgress.StartPosition = FormStartPosition.CenterParent;
                objfrmShowProgress.Show(this);
            }
        }
        private void CloseProgress()
        {
            // The pause runs on every call, even when no progress form is open.
            System.Threading.Thread.Sleep(30);
            if (objfrmShowProgress != null && !objfrmShowProgress.IsDisposed)
            {
                // When called from another thread, Invoke runs the close on the thread that
                // created the progress form.
                if (objfrmShowProgress.InvokeRequired)
                {
                    objfrmShowProgress.Invoke((System.Windows.Forms.MethodInvoker)delegate
                    {
                        objfrmShowProgress.Close();
                        objfrmShowProgress.Dispose();
                        objfrmShowProgress = null;
                    });
                }
                else
                {
                    objfrmShowProgress.Close();
                    objfrmShowProgress.Dispose();
                    objfrmShowProgress = null;
                }
            }
        }
        private void ShowProgress()
        {
            // Re-shows the existing progress form, on this form's thread when needed. With no live
            // form it does nothing.
            if (objfrmShowProgress == null || objfrmShowProgress.IsDisposed) return;
            if (this.InvokeRequired)
            {
                this.Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    objfrmShowProgress.Show(this);
                });
            }
            else
            {
                objfrmShowProgress.Show(this);
            }
        }
        protected override void Dispose(bool disposing)
        {
            // The grid and label sit in Controls, so base.Dispose disposes them; components is
            // disposed only when it was assigned.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private IContainer components = null;
        /// <summary>
        /// Designer layout: the title label sits above the grid, and the form has no border. The
        /// CellClick and Load handlers that drive the list are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDSCList));
            dataGridDSCList = new DataGridView();
            LblTitle = new Label();
            ((System.ComponentModel.ISupportInitialize)dataGridDSCList).BeginInit();
            SuspendLayout();
            // 
            // dataGridDSCList
            // 
            dataGridViewCellStyle1.BackColor = Color.Lavender;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridDSCList.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            dataGridDSCList.BackgroundColor = Color.White;
            dataGridDSCList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            dataGridDSCList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            dataGridDSCList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.HotTrack;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            dataGridDSCList.DefaultCellStyle = dataGridViewCellStyle3;
            dataGridDSCList.GridColor = System.Drawing.SystemColors.ButtonHighlight;
            dataGridDSCList.Location = new System.Drawing.Point(6, 114);
            dataGridDSCList.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            dataGridDSCList.Name = "dataGridDSCList";
            dataGridViewCellStyle4.BackColor = Color.DarkGray;
            dataGridViewCellStyle4.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.Padding = new Padding(0, 1, 0, 0);
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            dataGridDSCList.RowsDefaultCellStyle = dataGridViewCellStyle4;
            dataGridDSCList.Size = new Size(1014, 455);
            dataGridDSCList.TabIndex = 1;
            dataGridDSCList.CellClick += dataGridDSCList_CellClick;
            // 
            // LblTitle
            // 
            LblTitle.AutoSize = true;
            LblTitle.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
            LblTitle.ForeColor = Color.DimGray;
            LblTitle.Location = new Point(11, 89);
            LblTitle.Name = "LblTitle";
            LblTitle.Size = new Size(108, 20);
            LblTitle.TabIndex = 1;
            LblTitle.Text = "Pending DSC's";
            // 
            // frmDSCList
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            BackgroundImageLayout = ImageLayout.None;
            ClientSize = new Size(1024, 615);
            Controls.Add(LblTitle);
            Controls.Add(dataGridDSCList);
            Font = new System.Drawing.Font("Segoe UI", 9.75F);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmDSCList";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ISSUANCE DSC";
            Load += frmDSCList_Load;
            ((System.ComponentModel.ISupportInitialize)dataGridDSCList).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
