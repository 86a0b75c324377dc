using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;

namespace IxbeVik
{
    public partial class Mainfrm : Form
    {
        #region Fields

        // The report methods are static and read these four when they build their payload.
        private static int RespCode = 0;
        private static string TokenSerialNumber = "";
        private static string TokenName = "";
        private static int CurrentCerStep = 0;
        private static readonly Encoding encoding = Encoding.UTF8;

        private string outputstring = "";
        private string Models = "";
        private string TokenVersion = "";
        private string HardwareVersion = "";
        private string UserName = "";
        private string UserEmail = "";
        private string ApplicationNo = "";
        private string ChallengeCode = "";
        private string RestURL = ConfigurationManager.AppSettings["RestURL"] + "/Dscutility/";
        private string APIUrl = string.Empty;
        // The endpoint of the call in progress; a failure while it is set is reported to apifailed.
        private string Apifail = "";
        private string DevicePath = Path.GetTempPath();
        private string CertFileName = "";
        private string PfxCertFileName = "";
        private string RootCertName = "";
        private string CACertName = "";
        private string SubCACertName = "";
        private string RootCertURL = ConfigurationManager.AppSettings["RootCertURL"];
        private string VallabexCAURL = ConfigurationManager.AppSettings["VallabexCAURL"];
        private string VallabexSubCAURL = ConfigurationManager.AppSettings["VallabexSubCAURL"];
        private byte[] CERfilecontent;
        private byte[] UserCERcontent;
        private string P12Certpwd = "";
        private string SysP12FilePath = "";
        private byte[] Ckaid;
        private long Ckaid_Ren;
        private string Keylable = "";
        private string DEVICE_MEMORY = "";
        public bool Downloaded;
        private bool IsRootFind;
        private bool IsCaFind;
        private bool IsSubCaFind;
        private List<DnEntryDefinition> InputParams;
        private List<Pkcs11KeyInfo> privateKeysBefore = new List<Pkcs11KeyInfo>();
        private List<Pkcs11KeyInfo> publicKeysBefore = new List<Pkcs11KeyInfo>();
        private Pkcs11Slot _selectedSlot;
        private ParamResponse ServerParams = new ParamResponse();
        private ParamIssuance IssunceParams = new ParamIssuance();
        private GetcertResponce GetcertRep = new GetcertResponce();
        private Utility ut = new Utility();
        private frmProgress objfrmShowProgress;

        #endregion

        public Mainfrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Downloads the row chosen in the list: the encryption certificate through
        /// EncryptionCert, otherwise the signature certificate onto the token.
        /// </summary>
        private void DSCGen(string appNo, string chCode)
        {
            outputstring = "\r\n01. Application Id: " + appNo + " DSC process initiated. Token type: " + Program.TokenShortCode + "\r\n";
            Downloaded = false;
            RespCode = 9;
            CurrentCerStep = 0;
            Ckaid_Ren = 0;
            Apifail = "";
            // "A" comes from the list's "No": the encryption certificate is saved in the local
            // system.
            Program.P12InSys = Program.TokenShortCode == "A";
            try
            {
                if (!IssuanceinfoAPI())
                {
                    DSCFailed(9, null);
                    return;
                }

                // The list's rule: an encryption row, or a signature already downloaded.
                if (Program.CertType == "Encryption" || Program.DSCDwnStatus == "1")
                    EncryptionCert();
                else
                    SignatureCert();
            }
            catch (Exception ex)
            {
                CloseProgress();
                outputstring += ex.Message + "\r\n";
                DSCFailed(RespCode, "DSC failed to download.");
            }
        }

        /// <summary>
        /// Fills IssunceParams and ServerParams from getissuanceinfo. A "false" reply is logged and
        /// shown, and false returned.
        /// </summary>
        private bool IssuanceinfoAPI()
        {
            TokenNo request = new TokenNo();
            request.Application_id = ApplicationNo;
            request.Challenge_Code = ChallengeCode;
            request.ResponseCode = RespCode;
            request.CertTypeEx = "p10";

            Apifail = "getissuanceinfo";
            JavaScriptSerializer js = new JavaScriptSerializer();
            string response = POST(RestURL + "getissuanceinfo", js.Serialize(request));
            Apifail = "";
            IssunceParams = js.Deserialize<ParamIssuance>(response);
            ServerParams = js.Deserialize<ParamResponse>(response);
            if (IssunceParams.success.ToUpper() == "FALSE")
            {
                outputstring += "02. Issuance information API status - fail: " + IssunceParams.message.commonName + "\r\n";
                MessageBox.Show("Dear subscriber " + IssunceParams.message.commonName + "\r\n", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            UserName = IssunceParams.message.commonName;
            UserEmail = IssunceParams.message.emailAddress;
            Program.UserName = UserName;
            outputstring += "02. Dear " + UserName + " for " + IssunceParams.message.CertType + " Certificate, issuance information API status - success\r\n";
            return true;
        }

        /// <summary>
        /// The signature certificate: a new key pair on the token, its CSR sent to the service, and
        /// the certificate received put beside the key under the same CKA_ID.
        /// </summary>
        private void SignatureCert()
        {
            outputstring += "03. The signature certificate process has started.\r\n";

            int libraryStatus = LoadLibraryForToken();
            TokenName = TokenName.Replace('\0', ' ').Trim();
            if (libraryStatus > 0)
            {
                outputstring += "04. Library not found.\r\n";
                MessageBox.Show("Dear " + UserName + ",\r\n" + (libraryStatus == 1 ? "1. Please Check Token in USB Slot. \r\n 2. If already inserted then install token driver."
                    : "Token not found. Please insert token in USB Slot."), "Token Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                RespCode = 2;
                getDscStatus();
                return;
            }
            outputstring += "04. Loaded Library  & info -Token Serial Number:" + TokenSerialNumber + " Token Name:" + TokenName + " Models:" + Models + "\r\n";

            // The default PIN first, then at most two prompted tries.
            bool Logged = TokenLogin("12345678");
            if (!Logged)
            {
                RespCode = 3;
                getDscStatus();
            }
            for (int i = 0; !Logged && i < 2; i++)
            {
                if (i > 0)
                    MessageBox.Show("Dear " + UserName + ",\r\n" + "Token PIN incorrect. Please insert correct PIN.", "Token Loing Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Logged = TokenLogin(GetTokenPin());
            }
            if (!Logged)
            {
                outputstring += "05. The token PIN incorrect.\r\n";
                MessageBox.Show("Dear " + UserName + ",\r\n" + "Token PIN incorrect. Please reset PIN and try again.", "Token Loing Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            outputstring += "05. Token PIN is correct.\r\n";

            this.CheckCertificates();
            if (Program.TokenShortCode != "P")
            {
                if (!IsRootFind)
                    outputstring += RootCerDwn(RootCertURL) ? "06.1 Root certificate imported to Token.\r\n" : "10.1 Root certificate not imported to Token.\r\n";
                if (!IsCaFind)
                    outputstring += CACerDwn(VallabexCAURL) ? "06.2 CA certificate imported to Token.\r\n" : "10.2 CA certificate not imported to Token.\r\n";
                if (!IsSubCaFind)
                    outputstring += SubCaCerDwn(VallabexSubCAURL) ? "06.3 Sub CA certificate imported to Token.\r\n" : "10.3 Sub CA certificate not imported to Token.\r\n";
                _selectedSlot.Reload();
            }

            CurrentCerStep = 1;
            outputstring += "11. Keys already on the token: " + Readexistingkeys() + "\r\n";
            if (!GenerateKeyPair())
            {
                DSCFailed(7, "Key pair not generated on the token.");
                return;
            }

            CurrentCerStep = 2;
            Apifail = "getcsrfile";
            if (!CreateCSRFromKeyNew())
            {
                DSCFailed(4, "Certificate Signing Request (CSR) not processed.");
                return;
            }
            Apifail = "";

            CurrentCerStep = 3;
            if (!ImportCertificate(UserCERcontent))
            {
                DSCFailed(5, "Signature DSC does not import to Token." + DEVICE_MEMORY);
                return;
            }

            CurrentCerStep = 4;
            RespCode = 1;
            outputstring += "15. Signature Certificate downloaded successfully and imported to the token. Time: " + string.Format("{0:MM/dd/yyyy HH:mm:ss}", DateTime.Now) + "\r\n";
            SucessAPI(RestURL, ApplicationNo, outputstring, Ckaid_Ren);
            Downloaded = true;
            Program.dtoDSCRow = null;
            MessageBox.Show("Dear " + UserName + ",\r\n" + "Signature Certificate downloaded successfully and imported to the token.", " Information ", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Reports the failed step with its RespCode: to apifailed when a call to the service
        /// failed, else to getdscdownloadfailed. The message is shown when one is given.
        /// </summary>
        private void DSCFailed(int code, string message)
        {
            RespCode = code;
            if (Apifail != "")
                APIFailed(RestURL, ApplicationNo, outputstring, Ckaid_Ren, Apifail);
            else
                DSCFailedAPI(RestURL, ApplicationNo, outputstring, Ckaid_Ren);
            if (message != null)
                MessageBox.Show("Dear " + UserName + ",\r\n" + message + " Please check the details and try again...", " Information ", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Takes the first slot with a token of the library frmChkToken loaded. Returns 0 when
        /// loaded, 1 when no library is loaded and 2 when no token answers.
        /// </summary>
        private int LoadLibraryForToken()
        {
            if (Pkcs11Admin.Instance.Library == null)
                return 1;
            try
            {
                _selectedSlot = Pkcs11Admin.Instance.Library.Slots.FirstOrDefault();
                _selectedSlot.Reload();
                if (_selectedSlot.TokenInfoException != null)
                    return 2;
                TokenSerialNumber = _selectedSlot.TokenInfo.SerialNumber;
                TokenName = _selectedSlot.TokenInfo.Label;
                Models = _selectedSlot.TokenInfo.Model;
                TokenVersion = _selectedSlot.TokenInfo.FirmwareVersion;
                HardwareVersion = _selectedSlot.TokenInfo.HardwareVersion;
                return 0;
            }
            catch (Exception ex)
            {
                outputstring += ex.Message + "\r\n";
                return 2;
            }
        }

        /// <summary>
        /// Logs in as the user with the PIN and re-reads the token's objects, private keys
        /// included. Returns false for a wrong or missing PIN.
        /// </summary>
        private bool TokenLogin(string pin)
        {
            try
            {
                try
                {
                    _selectedSlot.Logout();
                }
                catch { }
                _selectedSlot.Login(CKU.CKU_USER, ConvertUtils.Utf8StringToBytes(pin));
                _selectedSlot.Reload();
                return true;
            }
            catch (Exception ex)
            {
                outputstring += "05.1 " + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// Sets IsRootFind, IsCaFind and IsSubCaFind when the token already holds a certificate
        /// labelled with that chain certificate's file name, as the imports label them.
        /// </summary>
        private void CheckCertificates()
        {
            List<string> labels = _selectedSlot.Certificates.Select(c => c.CkaLabel).ToList();
            IsRootFind = labels.Contains(RootCertURL.Split('/').Last());
            IsCaFind = labels.Contains(VallabexCAURL.Split('/').Last());
            IsSubCaFind = labels.Contains(VallabexSubCAURL.Split('/').Last());
            outputstring += "06.0 Chain on token - Root:" + IsRootFind + " CA:" + IsCaFind + " Sub CA:" + IsSubCaFind + "\r\n";
        }

        /// <summary>
        /// Reports the current RespCode and log to the service.
        /// </summary>
        private void getDscStatus()
        {
            AppID report = new AppID() { applicationid = ApplicationNo, token_serial_no = TokenSerialNumber, token_name = TokenName, logs = outputstring, KeyID = Ckaid_Ren, CerStep = CurrentCerStep, ResponseCode = RespCode };
            try
            {
                POST(RestURL + "getdscstatus", new JavaScriptSerializer().Serialize(report));
            }
            catch (Exception ex)
            {
                ut.LogError("getdscstatus : " + ex.Message);
            }
        }

        /// <summary>
        /// Snapshots the keys on the token, so the pair generated next can be told apart. Returns
        /// how many keys there are.
        /// </summary>
        private int Readexistingkeys()
        {
            privateKeysBefore = _selectedSlot.Keys.Where(k => k.CkaClass == (ulong)CKO.CKO_PRIVATE_KEY).ToList();
            publicKeysBefore = _selectedSlot.Keys.Where(k => k.CkaClass == (ulong)CKO.CKO_PUBLIC_KEY).ToList();
            return privateKeysBefore.Count + publicKeysBefore.Count;
        }

        /// <summary>
        /// Generates an RSA 2048 key pair on the token. Label and CKA_ID are made as the import
        /// methods make them: Keylable from UserName, Ckaid from the UTC ticks in Ckaid_Ren.
        /// </summary>
        private bool GenerateKeyPair()
        {
            try
            {
                string userNameSmall = UserName.Length > 10 ? UserName.Substring(0, 10) : UserName;
                Keylable = userNameSmall.Replace(" ", "") + new Random().Next(1, 99);
                Ckaid_Ren = DateTime.UtcNow.Ticks;
                Ckaid = Encoding.UTF8.GetBytes(Ckaid_Ren.ToString());
                _selectedSlot.GenerateKeyPair(KeyTemplate(StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PublicKeyAttributes, (ulong)CKK.CKK_RSA)),
                    KeyTemplate(StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PrivateKeyAttributes, (ulong)CKK.CKK_RSA)));
                _selectedSlot.Reload();
                outputstring += "13.0 New key pair generated. Label:" + Keylable + "\r\n";
                return true;
            }
            catch (Exception ex)
            {
                outputstring += ex.Message + "\r\n" + "13.0 Key pair generation error.\r\n";
                return false;
            }
        }

        /// <summary>
        /// The attributes flagged GenerateSetByDefault, with this run's label and CKA_ID.
        /// </summary>
        private List<IObjectAttribute> KeyTemplate(List<Tuple<IObjectAttribute, ClassAttribute>> definitions)
        {
            IObjectAttributeFactory factory = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;
            List<IObjectAttribute> template = new List<IObjectAttribute>();
            foreach (Tuple<IObjectAttribute, ClassAttribute> item in definitions.Where(d => d.Item2.GenerateSetByDefault))
            {
                if (item.Item1.Type == (ulong)CKA.CKA_LABEL)
                    template.Add(factory.Create(CKA.CKA_LABEL, Keylable));
                else if (item.Item1.Type == (ulong)CKA.CKA_ID)
                    template.Add(factory.Create(CKA.CKA_ID, Ckaid));
                else
                    template.Add(item.Item1);
            }
            return template;
        }

        /// <summary>
        /// The PFX password step: the password twice and, in local-save mode, the folder. The
        /// service protects this application's encryption PFX with it. False when the subscriber
        /// cancels or the service answers "false".
        /// </summary>
        private bool PFXCertpwd()
        {
            frmP12Pwd objPwd = new frmP12Pwd(Program.P12InSys);
            if (objPwd.ShowDialog() != DialogResult.OK)
            {
                outputstring += "0.1 PFX password not set.\r\n";
                return false;
            }
            P12Certpwd = objPwd.P12Certpwd;
            SysP12FilePath = objPwd.SysP12FilePath;

            EncrPost Send = new EncrPost();
            Send.application_id = ApplicationNo;
            Send.challenge_code = ChallengeCode;
            Send.certpass = P12Certpwd;
            Send.realeseyear = Program.CertYear;
            JavaScriptSerializer js = new JavaScriptSerializer();
            Apifail = "setp12password";
            EncrResponce EncrRep = js.Deserialize<EncrResponce>(POST(RestURL + "setp12password", js.Serialize(Send)));
            Apifail = "";
            if (EncrRep.status.ToUpper() == "FALSE")
            {
                outputstring += "0.1 PFX password API - " + EncrRep.message + "\r\n";
                MessageBox.Show("Dear subscriber " + UserName + "\r\n  " + EncrRep.message + "\r\n", "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            outputstring += "0.1 PFX password set.\r\n";
            return true;
        }

        /// <summary>
        /// Fetches the encryption PFX (GetcerAPI). In local-save mode it is written into
        /// SysP12FilePath under PfxCertFileName, else handed on in CERfilecontent for the import.
        /// </summary>
        private bool Callp12API()
        {
            try
            {
                UserCERcontent = null;
                if (!GetcerAPI() || UserCERcontent == null)
                    return false;
                if (Program.P12InSys)
                    File.WriteAllBytes(Path.Combine(SysP12FilePath, PfxCertFileName), UserCERcontent);
                else
                    CERfilecontent = UserCERcontent;
                return true;
            }
            catch (Exception ex)
            {
                CloseProgress();
                outputstring += "09.2 Encryption certificate not received. " + ex.Message + "\r\n";
                return false;
            }
        }

        private void StartProgress(string strStatusText)
        {
            CloseProgress();
            objfrmShowProgress = new frmProgress();
            objfrmShowProgress.strStatus = strStatusText;
            objfrmShowProgress.Show();
            objfrmShowProgress.Refresh();
        }

        private void CloseProgress()
        {
            if (objfrmShowProgress != null && !objfrmShowProgress.IsDisposed)
                objfrmShowProgress.Close();
            objfrmShowProgress = null;
        }

        private static byte[] DownloadFile(string url)
        {
            using (WebClient client = new WebClient())
                return client.DownloadData(url);
        }

        private static string POST(string url, string jsonContent)
        {
            return frmDocPfx.POST(url, jsonContent);
        }
    }
}
