/*
 * A login window with two overlapping panels: one takes an application id and a challenge code,
 * the other (reached with Ctrl+Shift+A) an admin id and password. On load it checks the internet
 * connection, then posts the configured app version and may show a version dialog. Each submit
 * handler validates its text boxes on the UI thread, then runs a login method on a worker thread
 * through LoaderService.RunAsync. The login method posts JSON to a RestURL endpoint and parses the
 * reply into a field (objLog or dtoDSCList) that the handler reads after the await. On success,
 * session values go into static Program fields, DscMaster is shown and this form is hidden.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using IxbeVik.Properties;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI.MechanismParams;
using System.Threading;
using System.Threading.Tasks;
using Net.Pkcs11Interop.LowLevelAPI41;
using IxbeVik.Models;

namespace IxbeVik
{
	public class frmLog : Form
	{
		//====================Class Variable=========================

		frmProgress objfrmShowProgress;
		/// <summary>
		/// WebURL is the bare configured address and appears only in log text. RestURL adds
		/// "/Dscbulk", so with a base X the admin login endpoint is X/Dscbulk/bulkloginCheck.
		/// </summary>
		readonly String WebURL = ConfigurationManager.AppSettings["RestURL"];
		readonly String RestURL = ConfigurationManager.AppSettings["RestURL"] + "/Dscbulk";
		/// <summary>
		/// Sent by CheckVersionAPI and shown in the footer. In CheckVersionAPI the same name in
		/// type positions (declaration, new) means a request type, and in the assignment it means
		/// this string.
		/// </summary>
		readonly String AppVersion = ConfigurationManager.AppSettings["AppVersion"];
		/// <summary>
		/// Each API method overwrites this shared field before posting, and two of them do so from
		/// worker threads.
		/// </summary>
		string APILoginURL = string.Empty;
		RALoginVal objLog = null;
		DscMaster mdfrm1 = new DscMaster();

		Utility ut = new Utility();
		/// <summary>
		/// Holds the last pending-DSC reply. CallLoginSubAPI resets it to null, and on success it
		/// is passed on through Program.dtoDSCRow.
		/// </summary>
		private dtoDSCList dtoDSCList = new dtoDSCList();
		DSCList ObjDS = new DSCList();

		private System.ComponentModel.IContainer components = null;
		//-------------------------Form Event-------------------------		

		public frmLog()
		{
			// ShowApp must follow InitializeComponent because it touches the panels created there,
			// and it makes the applicant panel the starting view.
			InitializeComponent();
			ShowApp();
		}
		private async void frmLogin_Load(object sender, EventArgs e)
		{
			// Runs first in Load, before any handler below can call LoaderService.RunAsync.
			LoaderService.Initialize(this);
			bool isOnline = await InternetHelper.CheckInternet();

			// When offline, the method returns before the version check, so the footer keeps the
			// offline notice and this form never sets Program.VerResult.
			if (!isOnline)
			{
				MessageBox.Show(
					"No internet connection detected.\nPlease check your network connection and try again.",
					"Connection Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);

				labelComp.Text =
					"No internet connection detected.  Please check your network connection and try again.";
				return;
			}

			// A false result covers both a server-reported bad version and any exception, so the
			// dialog opens only when a non-empty server message was parsed.
			if (!CheckVersionAPI())
			{
				if (!string.IsNullOrEmpty(Program.VerResult.message))
				{
					FrmVersion frm = new FrmVersion();
					frm.ShowDialog();
				}
			}


			// Reached on every online load, whatever the version check returned, and replaces the
			// designer footer text with the configured version.
			labelComp.Text = "Copyright © 2022 VallaBex ValdeTo Pvt.Ltd. All Rights Reserved | V " + AppVersion;
		}
		//----------API--------------------------------
		public static string POST(string url, string jsonContent)
		{
			// Posts a UTF-8 JSON body and returns the trimmed reply text. Any failure while
			// sending or reading, including an HTTP error status that GetResponse throws for,
			// shows a message box and returns "", which callers treat as failure.
			string result = ""; // store response

			// These ServicePointManager settings are process-wide and are set again on every call,
			// so they also govern any other HttpWebRequest the process makes.
			System.Net.ServicePointManager.Expect100Continue = true;
			System.Net.ServicePointManager.DefaultConnectionLimit = 100;
			System.Net.ServicePointManager.MaxServicePointIdleTime = 30000;
			System.Net.ServicePointManager.SecurityProtocol =
				SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

			System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

			var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.Method = "POST";

			UTF8Encoding encoding = new UTF8Encoding();
			byte[] bodyBytes = encoding.GetBytes(jsonContent);

			// ContentLength is the UTF-8 byte count, not the character count, so a body containing
			// "é" counts that character as 2.
			httpWebRequest.ContentLength = bodyBytes.Length;
			httpWebRequest.ContentType = "application/json";

			try
			{
				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					stream.Write(bodyBytes, 0, bodyBytes.Length);
				}

				// Get Response
				using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					var sr = new System.IO.StreamReader(httpResponse.GetResponseStream());
					// Trimming makes a whitespace-only reply empty, which the callers'
					// IsNullOrWhiteSpace checks reject.
					result = sr.ReadToEnd().Trim();

					sr.Close();
					return result;
				}
			}
			catch
			{
				MessageBox.Show(
					"No internet connection detected.\nPlease check your network connection and try again.",
					"Connection Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}

			return result;
		}
		//----------------------GET--------------
		public static string GET(string url)
		{
			// Unlike POST, sends no body and rethrows any exception, so the caller must handle
			// network errors itself.
			var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.Method = "GET";
			httpWebRequest.ContentType = "application/json";
			try
			{
				using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					var sr = new System.IO.StreamReader(httpResponse.GetResponseStream());
					string result = sr.ReadToEnd().Trim();
					sr.Close();
					return result;
				}
			}
			catch
			{
				throw;
			}
		}

		//------------------------------
		private bool CallLoginUserAPI(string Emailid, string Password)
		{
			// Returns true only when the reply parses, has a status, and that status is not
			// "FALSE" in any letter case. "true", "ok" or any other text counts as success.
			APILoginURL = RestURL + "/bulkloginCheck";
			// The click handler shows objLog's message, so none from an earlier attempt may stay.
			objLog = null;
			RALogin data = new RALogin()
			{
				Ra_Email = Emailid,
				Ra_Password = Password
			};
			JavaScriptSerializer js = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
			var json = js.Serialize(data);
			var response = POST(APILoginURL, json);

			if (string.IsNullOrWhiteSpace(response))
			{
				ut.LogError("1.1 Empty response from login Check API.");
				return false;
			}

			JavaScriptSerializer js1 = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
			// objLog is a field because the click handler reads its message after the background
			// call returns. A reply that is not JSON leaves it null.
			try
			{
				// Only a failed parse is swallowed here. A null status is caught just below.
				objLog = js1.Deserialize<RALoginVal>(response);
			}
			catch (Exception)
			{
			}

			if (objLog == null || objLog.status == null)
			{
				ut.LogError("1.1 Failed to deserialize login API response.");
				return false;
			}

			// The comparison is case-insensitive through ToUpper, so "false" and "False" both
			// fail.
			if (objLog.status.ToUpper() == "FALSE")
			{
				ut.LogError("\r\n1.1 API Status Authentication: Fail " + objLog.message + " URL:" + WebURL);
				return false;
			}
			else
			{
				ut.LogError("1.1 Dear Admin, " + objLog.message);
				// These static values carry the admin session to later forms, and they are written
				// only on success.
				Program.loginid = objLog.loginid;
				Program.sessionid = objLog.sessionid;
				Program.rndno = objLog.rndno;
				Program.emaiid = Emailid;
				return true;
			}
		}
		/// <summary>
		/// Runs on a worker thread. A parse exception goes to the outer catch, so dtoDSCList can
		/// stay null on failure, which the click handler checks before showing a message.
		/// </summary>
		private bool CallLoginSubAPI(string application_id, string challange_code)
		{
			APILoginURL = RestURL + "/getSubscriberPendingDSC";
			// As in CallLoginUserAPI, no reply from an earlier attempt may stay.
			dtoDSCList = null;

			try
			{
				SubLogin data = new SubLogin()
				{
					application_id = application_id,
					challange_code = challange_code
				};

				JavaScriptSerializer js = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
				string json = js.Serialize(data);
				string response = POST(APILoginURL, json);

				if (string.IsNullOrWhiteSpace(response))
				{
					ut.LogError("1.1 Empty response from PendingDSC API.");
					return false;
				}

				JavaScriptSerializer js1 = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
				dtoDSCList = js1.Deserialize<dtoDSCList>(response);

				if (dtoDSCList == null)
				{
					ut.LogError("1.1 Failed to deserialize API response.");
					return false;
				}

				// Here status is a bool, unlike the string status of the admin reply.
				if (!dtoDSCList.status)
				{
					ut.LogError(
						"\r\n1.1 API Status Authentication: Fail " +
						dtoDSCList.message + " URL:" + WebURL);
					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				ut.LogError(
					"1.2 Login on application id:" + application_id +
					", for PendingDSC " + ex.Message + " " + ex.StackTrace);
				return false;
			}
		}
		/// <summary>
		/// Called synchronously from Load on the UI thread after the internet check. It stores the
		/// parsed reply in Program.VerResult, which Load reads right after, and returns true only
		/// when that reply's status is true.
		/// </summary>
		private bool CheckVersionAPI()
		{
			APILoginURL = RestURL + "/check_app_version";

			try
			{
				AppVersion versionRequest = new AppVersion();
				versionRequest.App_version = AppVersion;

				JavaScriptSerializer js = new JavaScriptSerializer();
				string json = js.Serialize(versionRequest);

				string response = ApiManager.Post(
					APILoginURL,
					json,
					"0.0 Check Network Connectivity & Response");

				JavaScriptSerializer js1 = new JavaScriptSerializer();
				Program.VerResult = js1.Deserialize<AppVersionResult>(response);

				if (!Program.VerResult.status)
				{
					ut.LogError(
						"1.0 Not valid version [API] : " +
						Program.VerResult.status.ToString() +
						"  message :" +
						Program.VerResult.message);
					return false;
				}
			}
			catch (Exception ex)
			{
				ut.LogError(
					"1.1 ERROR :app_version :, app_version" +
					ex.Message + ex.StackTrace);
				return false;
			}

			return true;
		}
		//--------------------Event--------------------------

		private async void BtnUsrSubmit_Click(object sender, EventArgs e)
		{
			// Set before validation, so it stays "U" even when validation fails and the method
			// returns early.
			Program.UserType = "U";

			try
			{
				if (string.IsNullOrWhiteSpace(txtUserId.Text))
				{
					MessageBox.Show(
						"Subscriber application id is required.\nPlease enter the UserId and try again.",
						"Validation Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					txtUserId.Focus();
					return;
				}

				if (string.IsNullOrWhiteSpace(txtPassword.Text))
				{
					MessageBox.Show(
						"Subscriber challenge is required.\nPlease enter the  Password and try again.",
						"Validation Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					txtPassword.Focus();
					return;
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Task.Run keeps the blocking HTTP call off the UI thread. Both fields are trimmed, so
			// "  a@b " is sent as "a@b".
			bool Result = await LoaderService.RunAsync(async () =>
			{
				return await Task.Run(() =>
					CallLoginUserAPI(txtUserId.Text.Trim(), txtPassword.Text.Trim())
				);
			}, "TrustSign Processing data...");

			if (!Result)
			{
				ut.LogError(
					"\r\n1.3 Checking Admin (" + txtUserId.Text.Trim() +
					") Authentication : Fail. Time: " +
					DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));

				// The server message is shown only when a reply was parsed. An empty or unreadable
				// reply fails with no dialog beyond the one POST may show.
				if (objLog != null && objLog.message != null)
					MessageBox.Show(
						"Dear Admin, " + objLog.message.ToString() + "\r\n",
						"LOGIN INFORMATION",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				return;
			}

			ut.LogError(
				"\r\n 1.3 Admin (" + txtUserId.Text.Trim() +
				") authenticated successfully. Time:" +
				DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));

			// The login form is hidden, not closed, after DscMaster is shown.
			mdfrm1 = new DscMaster();
			mdfrm1.Show();
			mdfrm1 = null;
			this.Hide();
		}
		/// <summary>
		/// Shows the progress form, blocks the UI thread for 50 ms, closes it, then
		/// Application.Exit ends the message loop for all forms, with no confirmation, unlike
		/// btnAppClose_Click.
		/// </summary>
		private void btnUsrClose_Click(object sender, EventArgs e)
		{
			StartProgress("Loading...");
			System.Threading.Thread.Sleep(50);
			CloseProgress();
			ut.LogError("2.0 Application close.");
			Application.Exit();
		}
		//-------------------(App)------------------------------------
		private async void btnAppSubmit_Click(object sender, EventArgs e)
		{
			// Marks an applicant login, in contrast to "U" for admin.
			Program.UserType = "S";

			try
			{
				// Validation
				if (string.IsNullOrWhiteSpace(txtAppId.Text))
				{
					MessageBox.Show(
						"Subscriber application id is required.\nPlease enter the application id and try again.",
						"Validation Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					txtAppId.Focus();
					return;
				}

				if (string.IsNullOrWhiteSpace(txtChCode.Text))
				{
					MessageBox.Show(
						"Subscriber challenge is required.\nPlease enter the challenge code and try again.",
						"Validation Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					txtChCode.Focus();
					return;
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			bool result = await LoaderService.RunAsync(async () =>
			{
				return await Task.Run(() =>
					CallLoginSubAPI(txtAppId.Text.Trim(), txtChCode.Text.Trim())
				);
			}, "TrustSign Processing data...");

			if (!result)
			{
				ut.LogError(
					"\r\n1.2 Checking subscriber (" + txtAppId.Text.Trim() +
					") authentication : Fail. Time: " +
					DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));

				if (dtoDSCList != null && dtoDSCList.message != null)
					MessageBox.Show(
						dtoDSCList.message + "\r\n",
						"LOGIN INFORMATION",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);

				return;
			}

			ut.LogError(
				"\r\n1.0 Applicant (" + txtAppId.Text.Trim() +
				") authenticated successfully. Time: " +
				DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));

			// Reading _LstDSCList.Count requires the reply's list to be present whenever status is
			// true.
			ut.LogError(
				"1.1 Login on application id:" + txtAppId.Text.Trim() +
				", Applicant record count is: " +
				dtoDSCList._LstDSCList.Count.ToString());

			// Stores the whole reply statically before DscMaster is created.
			Program.dtoDSCRow = dtoDSCList;

			mdfrm1 = new DscMaster();
			mdfrm1.Show();
			mdfrm1 = null;
			this.Hide();
		}
		/// <summary>
		/// Asks for confirmation and closes only this form.
		/// </summary>
		private void btnAppClose_Click(object sender, EventArgs e)
		{
			DialogResult dr = MessageBox.Show("Are you sure you want to exit?", "Confirm Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (dr == DialogResult.Yes)
			{
				ut.LogError("2.0 Application close.");
				this.Close();
			}
		}
		private void PnlbtnApp_Click(object sender, EventArgs e)
		{
			ShowApp();
		}
		private void PnlBtnUser_Click(object sender, EventArgs e)
		{
			ShowAdmin();
		}
		/// <summary>
		/// PnlApp and PnlUser share one location and size, so switching visibility swaps the view.
		/// The admin tab button is left as it is.
		/// </summary>
		private void ShowApp()
		{
			PnlApp.Visible = true;
			PnlUser.Visible = false;
			PnlBtnUser.BackgroundImage = Resources.Deactive;
			PnlbtnApp.BackgroundImage = Resources.Active;
		}
		/// <summary>
		/// The admin tab starts hidden in the designer and becomes visible only here, so it appears
		/// once Ctrl+Shift+A is pressed and stays visible afterwards.
		/// </summary>
		private void ShowAdmin()
		{
			PnlApp.Visible = false;
			PnlUser.Visible = true;
			PnlBtnUser.Visible = true;
			PnlBtnUser.BackgroundImage = Resources.Active;
			PnlbtnApp.BackgroundImage = Resources.Deactive;
		}
		/// <summary>
		/// KeyPreview is set in the designer, so these shortcuts reach the form even while a text
		/// box has focus.
		/// </summary>
		private void frmLog_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.Shift && e.KeyCode == Keys.A)
			{
				ShowAdmin();
			}
			if (e.Control && e.Shift && e.KeyCode == Keys.U)
			{
				ShowApp();
			}
		}

		/// <summary>
		/// Creates a form only when none is open. A second call while one is open keeps the first
		/// status text.
		/// </summary>
		private void StartProgress(String statusText)
		{
			if (objfrmShowProgress == null || objfrmShowProgress.IsDisposed)
			{
				objfrmShowProgress = new frmProgress();
				objfrmShowProgress.strStatus = statusText;
				objfrmShowProgress.StartPosition = FormStartPosition.CenterParent;
				objfrmShowProgress.Show(this);
			}
		}

		/// <summary>
		/// Uses Invoke when called off the progress form's thread, so Close runs on its owning
		/// thread.
		/// </summary>
		private void CloseProgress()
		{
			if (objfrmShowProgress != null && !objfrmShowProgress.IsDisposed)
			{
				if (objfrmShowProgress.InvokeRequired)
				{
					objfrmShowProgress.Invoke(new MethodInvoker(delegate
					{
						objfrmShowProgress.Close();
					}));
				}
				else
				{
					objfrmShowProgress.Close();
				}
			}
		}

		/// <summary>
		/// The designer hides this button. It runs a 3-second sleep on a worker thread under the
		/// loader.
		/// </summary>
		private async void btnProcess_Click(object sender, EventArgs e)
		{
			await LoaderService.RunAsync(async () =>
			{
				await Task.Run(() =>
				{
					Thread.Sleep(3000);
				});
			}, "Processing data...");
		}

		//--------------------Designer--------------------------

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both login panels get the same location and size, PnlBtnUser and btnProcess start
		/// hidden, the challenge and password boxes mask input, and KeyPreview is enabled.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLog));
			this.PnlApp = new System.Windows.Forms.Panel();
			this.btnAppClose = new System.Windows.Forms.Button();
			this.btnAppSubmit = new System.Windows.Forms.Button();
			this.txtChCode = new System.Windows.Forms.TextBox();
			this.lblChCode = new System.Windows.Forms.Label();
			this.lblAppId = new System.Windows.Forms.Label();
			this.txtAppId = new System.Windows.Forms.TextBox();
			this.PnlbtnApp = new System.Windows.Forms.Button();
			this.PnlBtnUser = new System.Windows.Forms.Button();
			this.PnlUser = new System.Windows.Forms.Panel();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnUsrClose = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.BtnUsrSubmit = new System.Windows.Forms.Button();
			this.lblUserid = new System.Windows.Forms.Label();
			this.txtUserId = new System.Windows.Forms.TextBox();
			this.labelComp = new System.Windows.Forms.Label();
			this.btnProcess = new System.Windows.Forms.Button();
			this.PnlApp.SuspendLayout();
			this.PnlUser.SuspendLayout();
			this.SuspendLayout();
			// 
			// PnlApp
			// 
			this.PnlApp.BackColor = System.Drawing.Color.White;
			this.PnlApp.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("PnlApp.BackgroundImage")));
			this.PnlApp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.PnlApp.Controls.Add(this.btnAppClose);
			this.PnlApp.Controls.Add(this.btnAppSubmit);
			this.PnlApp.Controls.Add(this.txtChCode);
			this.PnlApp.Controls.Add(this.lblChCode);
			this.PnlApp.Controls.Add(this.lblAppId);
			this.PnlApp.Controls.Add(this.txtAppId);
			this.PnlApp.ForeColor = System.Drawing.Color.White;
			this.PnlApp.Location = new System.Drawing.Point(80, 193);
			this.PnlApp.Name = "PnlApp";
			this.PnlApp.Size = new System.Drawing.Size(580, 250);
			this.PnlApp.TabIndex = 8;
			// 
			// btnAppClose
			// 
			this.btnAppClose.BackColor = System.Drawing.Color.White;
			this.btnAppClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnAppClose.BackgroundImage")));
			this.btnAppClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.btnAppClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAppClose.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.btnAppClose.ForeColor = System.Drawing.Color.White;
			this.btnAppClose.Location = new System.Drawing.Point(353, 188);
			this.btnAppClose.Name = "btnAppClose";
			this.btnAppClose.Size = new System.Drawing.Size(108, 40);
			this.btnAppClose.TabIndex = 12;
			this.btnAppClose.UseVisualStyleBackColor = false;
			this.btnAppClose.Click += new System.EventHandler(this.btnAppClose_Click);
			// 
			// btnAppSubmit
			// 
			this.btnAppSubmit.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnAppSubmit.BackgroundImage")));
			this.btnAppSubmit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.btnAppSubmit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAppSubmit.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.btnAppSubmit.ForeColor = System.Drawing.Color.White;
			this.btnAppSubmit.Location = new System.Drawing.Point(464, 188);
			this.btnAppSubmit.Name = "btnAppSubmit";
			this.btnAppSubmit.Size = new System.Drawing.Size(108, 40);
			this.btnAppSubmit.TabIndex = 11;
			this.btnAppSubmit.UseVisualStyleBackColor = false;
			this.btnAppSubmit.Click += new System.EventHandler(this.btnAppSubmit_Click);
			// 
			// txtChCode
			// 
			this.txtChCode.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtChCode.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtChCode.ForeColor = System.Drawing.Color.FromArgb(110, 139, 184);
			this.txtChCode.Location = new System.Drawing.Point(71, 143);
			this.txtChCode.MaxLength = 30;
			this.txtChCode.Name = "txtChCode";
			this.txtChCode.Size = new System.Drawing.Size(495, 22);
			this.txtChCode.TabIndex = 10;
			this.txtChCode.UseSystemPasswordChar = true;
			// 
			// lblChCode
			// 
			this.lblChCode.AutoSize = true;
			this.lblChCode.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.lblChCode.ForeColor = System.Drawing.Color.DimGray;
			this.lblChCode.Location = new System.Drawing.Point(23, 106);
			this.lblChCode.Name = "lblChCode";
			this.lblChCode.Size = new System.Drawing.Size(112, 19);
			this.lblChCode.TabIndex = 41;
			this.lblChCode.Text = "Challenge code";
			// 
			// lblAppId
			// 
			this.lblAppId.AutoSize = true;
			this.lblAppId.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.lblAppId.ForeColor = System.Drawing.Color.DimGray;
			this.lblAppId.Location = new System.Drawing.Point(23, 12);
			this.lblAppId.Name = "lblAppId";
			this.lblAppId.Size = new System.Drawing.Size(103, 19);
			this.lblAppId.TabIndex = 39;
			this.lblAppId.Text = "Application Id";
			// 
			// txtAppId
			// 
			this.txtAppId.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtAppId.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtAppId.ForeColor = System.Drawing.Color.FromArgb(110, 139, 184);
			this.txtAppId.Location = new System.Drawing.Point(71, 52);
			this.txtAppId.MaxLength = 50;
			this.txtAppId.Name = "txtAppId";
			this.txtAppId.Size = new System.Drawing.Size(495, 22);
			this.txtAppId.TabIndex = 9;
			// 
			// PnlbtnApp
			// 
			this.PnlbtnApp.BackColor = System.Drawing.Color.Transparent;
			this.PnlbtnApp.BackgroundImage = Resources.Active;
			this.PnlbtnApp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.PnlbtnApp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.PnlbtnApp.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
			this.PnlbtnApp.ForeColor = System.Drawing.Color.Transparent;
			this.PnlbtnApp.Location = new System.Drawing.Point(65, 116);
			this.PnlbtnApp.Name = "PnlbtnApp";
			this.PnlbtnApp.Size = new System.Drawing.Size(143, 51);
			this.PnlbtnApp.TabIndex = 1;
			this.PnlbtnApp.Text = "Application Id";
			this.PnlbtnApp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.PnlbtnApp.UseVisualStyleBackColor = false;
			this.PnlbtnApp.Click += new System.EventHandler(this.PnlbtnApp_Click);
			// 
			// PnlBtnUser
			// 
			this.PnlBtnUser.BackColor = System.Drawing.Color.Transparent;
			this.PnlBtnUser.BackgroundImage = Resources.Deactive;
			this.PnlBtnUser.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.PnlBtnUser.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.PnlBtnUser.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
			this.PnlBtnUser.ForeColor = System.Drawing.Color.Transparent;
			this.PnlBtnUser.Location = new System.Drawing.Point(210, 116);
			this.PnlBtnUser.Name = "PnlBtnUser";
			this.PnlBtnUser.Size = new System.Drawing.Size(143, 51);
			this.PnlBtnUser.TabIndex = 2;
			this.PnlBtnUser.Text = "Admin Id";
			this.PnlBtnUser.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.PnlBtnUser.UseVisualStyleBackColor = false;
			this.PnlBtnUser.Visible = false;
			this.PnlBtnUser.Click += new System.EventHandler(this.PnlBtnUser_Click);
			// 
			// PnlUser
			// 
			this.PnlUser.BackColor = System.Drawing.Color.White;
			this.PnlUser.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("PnlUser.BackgroundImage")));
			this.PnlUser.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.PnlUser.Controls.Add(this.txtPassword);
			this.PnlUser.Controls.Add(this.btnUsrClose);
			this.PnlUser.Controls.Add(this.label3);
			this.PnlUser.Controls.Add(this.BtnUsrSubmit);
			this.PnlUser.Controls.Add(this.lblUserid);
			this.PnlUser.Controls.Add(this.txtUserId);
			this.PnlUser.ForeColor = System.Drawing.Color.White;
			this.PnlUser.Location = new System.Drawing.Point(80, 193);
			this.PnlUser.Name = "PnlUser";
			this.PnlUser.Size = new System.Drawing.Size(580, 250);
			this.PnlUser.TabIndex = 3;
			// 
			// txtPassword
			// 
			this.txtPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtPassword.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtPassword.ForeColor = System.Drawing.Color.FromArgb(110, 139, 184);
			this.txtPassword.Location = new System.Drawing.Point(71, 142);
			this.txtPassword.MaxLength = 30;
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(495, 22);
			this.txtPassword.TabIndex = 5;
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// btnUsrClose
			// 
			this.btnUsrClose.BackColor = System.Drawing.Color.White;
			this.btnUsrClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnUsrClose.BackgroundImage")));
			this.btnUsrClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.btnUsrClose.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnUsrClose.FlatAppearance.BorderSize = 0;
			this.btnUsrClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
			this.btnUsrClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
			this.btnUsrClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnUsrClose.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.btnUsrClose.ForeColor = System.Drawing.Color.White;
			this.btnUsrClose.Location = new System.Drawing.Point(354, 189);
			this.btnUsrClose.Name = "btnUsrClose";
			this.btnUsrClose.Size = new System.Drawing.Size(108, 40);
			this.btnUsrClose.TabIndex = 7;
			this.btnUsrClose.UseVisualStyleBackColor = false;
			this.btnUsrClose.Click += new System.EventHandler(this.btnUsrClose_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.label3.ForeColor = System.Drawing.Color.DimGray;
			this.label3.Location = new System.Drawing.Point(21, 105);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(77, 19);
			this.label3.TabIndex = 46;
			this.label3.Text = "Password ";
			// 
			// BtnUsrSubmit
			// 
			this.BtnUsrSubmit.BackColor = System.Drawing.Color.White;
			this.BtnUsrSubmit.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnUsrSubmit.BackgroundImage")));
			this.BtnUsrSubmit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.BtnUsrSubmit.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.BtnUsrSubmit.FlatAppearance.BorderSize = 0;
			this.BtnUsrSubmit.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
			this.BtnUsrSubmit.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
			this.BtnUsrSubmit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.BtnUsrSubmit.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.BtnUsrSubmit.ForeColor = System.Drawing.Color.White;
			this.BtnUsrSubmit.Location = new System.Drawing.Point(465, 189);
			this.BtnUsrSubmit.Name = "BtnUsrSubmit";
			this.BtnUsrSubmit.Size = new System.Drawing.Size(108, 40);
			this.BtnUsrSubmit.TabIndex = 6;
			this.BtnUsrSubmit.UseVisualStyleBackColor = false;
			this.BtnUsrSubmit.Click += new System.EventHandler(this.BtnUsrSubmit_Click);
			// 
			// lblUserid
			// 
			this.lblUserid.AutoSize = true;
			this.lblUserid.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
			this.lblUserid.ForeColor = System.Drawing.Color.DimGray;
			this.lblUserid.Location = new System.Drawing.Point(21, 13);
			this.lblUserid.Name = "lblUserid";
			this.lblUserid.Size = new System.Drawing.Size(74, 19);
			this.lblUserid.TabIndex = 44;
			this.lblUserid.Text = "Admin Id ";
			// 
			// txtUserId
			// 
			this.txtUserId.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtUserId.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtUserId.ForeColor = System.Drawing.Color.FromArgb(110, 139, 184);
			this.txtUserId.Location = new System.Drawing.Point(71, 50);
			this.txtUserId.MaxLength = 50;
			this.txtUserId.Name = "txtUserId";
			this.txtUserId.Size = new System.Drawing.Size(495, 22);
			this.txtUserId.TabIndex = 4;
			// 
			// labelComp
			// 
			this.labelComp.AutoSize = true;
			this.labelComp.BackColor = System.Drawing.Color.FromArgb(20, 63, 116);
			this.labelComp.Font = new System.Drawing.Font("Segoe UI", 10F);
			this.labelComp.ForeColor = System.Drawing.Color.White;
			this.labelComp.Location = new System.Drawing.Point(13, 585);
			this.labelComp.Name = "labelComp";
			this.labelComp.Size = new System.Drawing.Size(456, 19);
			this.labelComp.TabIndex = 9;
			this.labelComp.Text = "Copyright © 2022 VallaBex ValdeTo Pvt. Ltd.  All Rights Reserved | V 1.0";
			// 
			// btnProcess
			// 
			this.btnProcess.BackColor = System.Drawing.Color.FromArgb(255, 192, 128);
			this.btnProcess.BackgroundImage = Resources.Active;
			this.btnProcess.Location = new System.Drawing.Point(654, 12);
			this.btnProcess.Name = "btnProcess";
			this.btnProcess.Size = new System.Drawing.Size(75, 23);
			this.btnProcess.TabIndex = 10;
			this.btnProcess.Text = "Process";
			this.btnProcess.UseVisualStyleBackColor = false;
			this.btnProcess.Visible = false;
			this.btnProcess.Click += new System.EventHandler(this.btnProcess_Click);
			// 
			// frmLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(227, 234, 242);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(741, 620);
			this.Controls.Add(this.btnProcess);
			this.Controls.Add(this.PnlUser);
			this.Controls.Add(this.labelComp);
			this.Controls.Add(this.PnlApp);
			this.Controls.Add(this.PnlBtnUser);
			this.Controls.Add(this.PnlbtnApp);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.Color.White;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "frmLog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "VallaBex";
			this.Load += new System.EventHandler(this.frmLogin_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmLog_KeyDown);
			this.PnlApp.ResumeLayout(false);
			this.PnlApp.PerformLayout();
			this.PnlUser.ResumeLayout(false);
			this.PnlUser.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Panel PnlApp;
		private System.Windows.Forms.Button PnlbtnApp;
		private System.Windows.Forms.Button PnlBtnUser;
		private System.Windows.Forms.Button btnAppSubmit;
		private System.Windows.Forms.TextBox txtChCode;
		private System.Windows.Forms.Label lblChCode;
		private System.Windows.Forms.Label lblAppId;
		private System.Windows.Forms.TextBox txtAppId;
		private System.Windows.Forms.Button btnAppClose;
		private System.Windows.Forms.Panel PnlUser;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnUsrClose;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button BtnUsrSubmit;
		private System.Windows.Forms.Label lblUserid;
		private System.Windows.Forms.TextBox txtUserId;
		private System.Windows.Forms.Label labelComp;
		private System.Windows.Forms.Button btnProcess;

		//--------------------Request Data--------------------------

		public class RALogin
		{
			public string Ra_Email { get; set; }
			public string Ra_Password { get; set; }
		}

		/// <summary>
		/// JavaScriptSerializer writes the property names as JSON keys, so renaming a property here
		/// or in RALogin changes the request body.
		/// </summary>
		public class SubLogin
		{
			public string application_id { get; set; }
			public string challange_code { get; set; }
		}
	}
}
