/*
 * Runs the encryption-certificate workflow for the main form. It either downloads the certificate
 * to the local system, or logs into a PKCS#11 token, imports any missing root and CA certificates,
 * downloads the certificate and imports it with a routine chosen by token type. Progress is
 * appended to the shared outputstring field, and RespCode is set before each success or failure
 * report to the server. Two CSR builders turn server-supplied subject fields into DN entries
 * through AddServerParamToTokenParam, sign a request with a private key on the selected slot and
 * upload it. Small helpers save a stream to a file, create a target directory and post multipart
 * form data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Windows.Forms;
using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using IxbeVik;


namespace IxbeVik
{
    public partial class Mainfrm : Form
    {
        /// <summary>
        /// Program.P12InSys chooses between the two paths. Each path that reaches a server report
        /// sets RespCode first: 1 for success, 6 for a failed download or import. The report calls
        /// must stay after those assignments, because the code sets no other value on those
        /// branches.
        /// </summary>
        private void EncryptionCert()
        {
            // outputstring collects the numbered progress log that is passed to every server
            // report below, so text appended anywhere in the run travels with the result.
            outputstring += "\r\n" + "0.0 The encryption certificate process has started." + "\r\n";

            // When PFXCertpwd returns false, only the start line has been logged, and no RespCode
            // is set.
            if(!PFXCertpwd())
            {
                return;
            }

            // On this branch no token library is loaded and no login is attempted.
            if(Program.P12InSys)
            {
                // A failed download is reported with RespCode 6 and clears Downloaded. A
                // successful one logs SysP12FilePath, and Program.dtoDSCRow is cleared only after
                // the success report.
                if(!Callp12API())
                {
                    this.outputstring += " 7.0 Encryption Certificate not downloaded in your local system";
                    RespCode = 6;
                    this.PfxP12FailedAPI(this.RestURL, ApplicationNo, outputstring);
                    this.Downloaded = false;
                }
                else
                {
                    outputstring = outputstring + "07. Encryption Certificate downloaded successfully in your local system. Location :" + SysP12FilePath;
                    RespCode = 1;
                    this.SucessP12API(this.RestURL, ApplicationNo, outputstring);
                    
                    Program.dtoDSCRow = null;                 
                    
                }             
                

            }
            else
            {
                String TokenPin = "12345678";
                bool flag;

                int libraryStatus = this.LoadLibraryForToken();

                // NUL characters in the token name and model become spaces. Only the name is
                // trimmed, so Models can keep trailing spaces in the log line.
                TokenName = TokenName.Replace('\0', ' ').Trim();
                Models = Models.Replace('\0', ' ');

                // A libraryStatus above 0 means the library did not load. Values 1 and 2 each show
                // their own message, and other positive values show none. Every case sets RespCode
                // 2, runs getDscStatus and returns.
                if (libraryStatus > 0)
                {
                    outputstring += "04. Library not found.\r\n";

                    if(libraryStatus == 1)
                        MessageBox.Show("Dear " + UserName + ",\r\n1. Please Check Token in USB Slot. \r\n 2. If already inserted then " +
                        "install token driver.", "Token Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    if (libraryStatus == 2)
                        MessageBox.Show("Dear " + UserName + ",\r\n" + "Token not found. Please insert token in USB Slot.", "Token Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    RespCode = 2;
                    this.getDscStatus();

                    return;
                }
                else
                {
                    outputstring = outputstring + "04. Loaded Library  & info -Token Serial Number:" + TokenSerialNumber + " Token Name:" +
                        TokenName + " Models:" + Models + " TokenVersion:" + TokenVersion + " HardwareVersion:" + HardwareVersion + "\r\n";


                    // An empty serial number ends the run after the message. On this branch there
                    // is no login, no RespCode change and no server report.
                    if (TokenSerialNumber == "")
                    {
                        MessageBox.Show("Dear " + UserName + ",\r\n" + "Token Serial Number not found. Please use other token in USB Slot.", "Token Information", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        outputstring += "04.1 Token Serial Number not found. Please use other token in USB Slot.\r\n";
                    }
                    else
                    {


                        TokenPin = "12345678";
                        // Up to three login attempts are made: first with the PIN set above, then
                        // twice with a value from GetTokenPin. RespCode becomes 3 and getDscStatus
                        // runs before the first prompt. After the third failure the method returns
                        // with no server report.
                        bool Logged = this.TokenLogin(TokenPin);
                        if (!Logged)
                        {
                            RespCode = 3;
                            this.getDscStatus();

                            TokenPin = this.GetTokenPin();
                            Logged = this.TokenLogin(TokenPin);
                            if (!Logged)
                            {
                                outputstring += "05. The token PIN incorrect.\r\n";
                                MessageBox.Show("Dear " + UserName + ",\r\n" + "Token PIN incorrect. " +
                                    "Please insert correct PIN.", "Token Loing Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                TokenPin = this.GetTokenPin();
                                Logged = this.TokenLogin(TokenPin);
                                if (!Logged)
                                {
                                    MessageBox.Show("Dear " + UserName + ",\r\n" + "Token PIN incorrect. " +
                                        "Please reset PIN and try again.", "Token Loing Information",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                    return;
                                }

                            }
                        }
                        else
                            outputstring += "05. Token PIN is correct.\r\n";

                        // IsRootFind, IsCaFind and IsSubCaFind are read right after
                        // CheckCertificates. The chain imports below are skipped entirely when
                        // TokenShortCode is "P".
                        this.CheckCertificates();

                        if (Program.TokenShortCode != "P")
                        {
                            if (!this.IsRootFind)
                            {
                                bool rootDownload = this.RootCerDwn(this.RootCertURL);

                                if (!rootDownload)
                                {
                                    this.outputstring += "10.1 Root certificate  " + Program.CertYear + " not imported to Token.\r\n";
                                }
                                else
                                    this.outputstring += "06.1 Root certificate " + Program.CertYear + "  imported to Token.\r\n";

                                // The slot is reloaded after each import attempt, so later steps
                                // see the token's current objects. The flag is set true whether or
                                // not the download succeeded, so a failed root certificate is not
                                // tried again on a later pass unless the flag is reset.
                                this._selectedSlot.Reload();
                                this.IsRootFind = true;
                            }

                            // The CA and Sub CA steps follow the same pattern as the root step:
                            // attempt the download, log a 06.x or 10.x line, reload the slot, then
                            // mark the certificate as found.
                            if (!this.IsCaFind)
                            {
                                bool caDownload = this.CACerDwn(this.VallabexCAURL);

                                if (!caDownload)
                                {
                                    this.outputstring += "10.2 CA certificate  " + Program.CertYear + " not import to Token.\r\n";
                                }
                                else
                                {
                                    this.outputstring += "06.2 CA certificate  " + Program.CertYear + " imported to Token.\r\n";
                                }

                                this._selectedSlot.Reload();
                                this.IsCaFind = true;
                            }

                            if (!this.IsSubCaFind)
                            {
                                bool subcaDownload = this.SubCaCerDwn(this.VallabexSubCAURL);
                                if (!subcaDownload)
                                {
                                    this.outputstring += "10.3 Sub CA certificate  " + Program.CertYear + " not import to Token.\r\n";
                                }
                                else
                                {
                                    this.outputstring += "06.3 Sub CA certificate  " + Program.CertYear + " imported to Token.\r\n";
                                }

                                this._selectedSlot.Reload();
                                this.IsSubCaFind = true;
                            }
                        }

                        // On the token path a failed download returns here with no RespCode change
                        // and no server report from this method, unlike the local-file path above.
                        if (!this.Callp12API())
                        {
                            return;
                        }

                        flag = false;
                        StartProgress("Please Wait...");
                        Thread.Sleep(30);
                        // TokenShortCode selects the import routine. "S" and "M" each have their
                        // own routine, and only "M" also receives the PIN that logged in. Every
                        // other code, including "P", uses ImportPfxCertificate.
                        if (Program.TokenShortCode == "S")
                        {
                            flag = this.ImportPfxCertificateSafeNet(this.P12Certpwd, this.CERfilecontent);
                        }
                        else if (Program.TokenShortCode == "M")
                        {
                            flag = this.ImportPfxCertificatemToken(this.P12Certpwd, this.CERfilecontent, TokenPin);
                        }
                        else
                        {
                            flag = this.ImportPfxCertificate(this.P12Certpwd, this.CERfilecontent);
                        }
                        CloseProgress();
                        // Success logs a timestamp, sets RespCode 1, clears Program.dtoDSCRow and
                        // reports. Failure sets RespCode 6, reports, and adds DEVICE_MEMORY to the
                        // message shown.
                        if (flag)
                        {
                            this.outputstring = this.outputstring + "10.1. Encryption Certificate downloaded successfully and imported to the token. Time: " + string.Format("{0:MM/dd/yyyy HH:mm:ss}", DateTime.Now) + "\r\n";
                            RespCode = 1;
                            Program.dtoDSCRow = null;

                            this.SucessP12API(this.RestURL, ApplicationNo, this.outputstring);


                            MessageBox.Show("Dear " + UserName + ",\r\n" + "Encryption Certificate downloaded successfully and imported to the token. Time.\r\n", " Information ", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            this.outputstring = this.outputstring + "10.1 Encryption certificate not imported to token. Time : " + string.Format("{0:MM/dd/yyyy HH:mm:ss}", DateTime.Now) + "\r\n";
                            RespCode = 6;
                            this.PfxP12FailedAPI(this.RestURL, ApplicationNo, this.outputstring);
                            MessageBox.Show("Dear " + UserName + ",\r\n" + "Encryption DSC does not import to Token." + DEVICE_MEMORY + " Please check the details and try again...", " Information ", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps a DN definition to the field of ServerParams.message whose case label equals its
        /// Name, compared case-sensitively. A null or empty field, a name with no case (such as
        /// "Pseudonym") and any exception all yield "", so callers treat "" as no value. Example:
        /// Name "countryName" with message.countryName "DE" returns "DE".
        /// </summary>
        private string AddServerParamToTokenParam(DnEntryDefinition TokenParam)
        {
            string TokenParamvalue = "";

            try
            {

                if (this.ServerParams != null)
                {
                    switch (TokenParam.Name)
                    {
                        case "commonName":

                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.commonName) ? this.ServerParams.message.commonName : "";
                            break;
                        case "title":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.title) ? this.ServerParams.message.title : "";
                            break;
                        case "serialNumber":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.serialNumber) ? this.ServerParams.message.serialNumber : "";
                            break;
                        case "countryName":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.countryName) ? this.ServerParams.message.countryName : "";
                            break;
                        case "telephoneNumber":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.telephoneNumber) ? this.ServerParams.message.telephoneNumber : "";
                            break;
                        case "stateOrProvinceName":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.stateOrProvinceName) ? this.ServerParams.message.stateOrProvinceName : "";
                            break;
                        case "postalCode":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.postalCode) ? this.ServerParams.message.postalCode : "";
                            break;
                        case "organizationName":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.organizationName) ? this.ServerParams.message.organizationName : "";
                            break;
                        case "organizationalUnitName":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.organizationalUnitName) ? this.ServerParams.message.organizationalUnitName : "";
                            break;
                        case "organisationidentifier":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.organisationidentifier) ? this.ServerParams.message.organisationidentifier : "";
                            break;
                        case "emailAddress":
                            TokenParamvalue = !string.IsNullOrEmpty(this.ServerParams.message.emailAddress) ? this.ServerParams.message.emailAddress : "";
                            break;
                        default:
                            TokenParamvalue = "";
                            break;
                    }


                }
                else
                {
                    // This throw lands in the empty catch below, so a null ServerParams only makes
                    // the method return "". A null message behaves the same way, through the null
                    // dereference.
                    throw new Exception("ServerParams are null.");
                }

            }
            catch (Exception) { }
            return TokenParamvalue;
        }
        /// <summary>
        /// Signs a CSR with the private key whose CkaId equals this.Ckaid, the field
        /// CreateCSRFromKeyNew sets when it matches a new pair. The CSR is then written to a file
        /// under DevicePath and uploaded through UploadCsrDwnCER. Returns true only when the whole
        /// try block completes; any exception is logged to outputstring and yields false.
        /// </summary>
        private bool CreateCSRFromKey()
        {
            string subject = null;
            byte[] csr = null;

            this.InputParams = new List<DnEntryDefinition>();

            bool flag = false;
            
            try
            {
                List<Pkcs11KeyInfo> privateKeysAfter = new List<Pkcs11KeyInfo>();
                List<Pkcs11KeyInfo> publicKeysAfter = new List<Pkcs11KeyInfo>();

                // A null slot or key list leaves both lists empty, so the private-key branch below
                // is not taken.
                if (this._selectedSlot != null && this._selectedSlot.Keys != null)
                {
                    // Every key that is not a private key goes to publicKeysAfter, whatever its
                    // class.
                    foreach (var key in this._selectedSlot.Keys)
                    {
                        // Identify private keys for the signing operation
                        if (key.CkaClass == (ulong)CKO.CKO_PRIVATE_KEY)
                            privateKeysAfter.Add(key);
                        // Identify public keys for verification operation
                        else
                            publicKeysAfter.Add(key);
                    }
                }

                // Eleven DN attribute definitions are keyed by OID. A definition's Name must match
                // a case in AddServerParamToTokenParam for a server value to be found.
                Pkcs11AdminConfig Pkcs11AdminConfig1 = new Pkcs11AdminConfig();
                Pkcs11AdminConfig1.DnEntryDefinitions = new DnEntryDefinitions();
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.3", new DnEntryDefinition() { Name = "commonName", Oid = "2.5.4.3", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.12", new DnEntryDefinition() { Name = "title", Oid = "2.5.4.12", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.5", new DnEntryDefinition() { Name = "serialNumber", Oid = "2.5.4.5", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.6", new DnEntryDefinition() { Name = "countryName", Oid = "2.5.4.6", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.20", new DnEntryDefinition() { Name = "telephoneNumber", Oid = "2.5.4.20", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.8", new DnEntryDefinition() { Name = "stateOrProvinceName", Oid = "2.5.4.8", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.17", new DnEntryDefinition() { Name = "postalCode", Oid = "2.5.4.17", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.10", new DnEntryDefinition() { Name = "organizationName", Oid = "2.5.4.10", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.11", new DnEntryDefinition() { Name = "organizationalUnitName", Oid = "2.5.4.11", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.97", new DnEntryDefinition() { Name = "organisationidentifier", Oid = "2.5.4.97", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.65", new DnEntryDefinition() { Name = "Pseudonym", Oid = "2.5.4.65", ValueType = DnEntryValueType.Utf8String });

                // InputParams is filled from the definitions and set back to null once the entries
                // are built.
                foreach (var selProvInfo in Pkcs11AdminConfig1.DnEntryDefinitions.Values)
                {
                    this.InputParams.Add(selProvInfo);
                }

                DnEntry[] dnEntries;
                dnEntries = new DnEntry[InputParams.Count];
                int CT = 0;
                for (int i = 0; i < InputParams.Count; i++)
                {
                    DnEntry dnEntry = new DnEntry(InputParams[i], AddServerParamToTokenParam(InputParams[i]));

                    if (AddServerParamToTokenParam(InputParams[i]) != "")
                    {
                        dnEntries[CT] = dnEntry;
                        CT = CT + 1;
                    }
                    else if (InputParams[i].Oid == "2.5.4.65")
                    {
                        dnEntries[CT] = dnEntry;
                        CT = CT + 1;
                    }

                }
                this.InputParams = null;
              
                // Copies the first CT slots into an exact-size array, so no unused null slots
                // reach the CSR generator.
                DnEntry[] newDnEntries;
                newDnEntries = new DnEntry[CT];
                for (int i = 0; i < CT; i++)
                {
                    newDnEntries[i] = dnEntries[i];
                }

                if (privateKeysAfter != null && privateKeysAfter.Count > 0)
                {
                    if (newDnEntries != null && newDnEntries.Count() > 0)
                    {
                        // Picks the last private key whose CkaId bytes equal this.Ckaid, ignoring
                        // keys without a CKA_ID. If none matches, the throw in either branch below
                        // is caught and the method returns false.
                        Pkcs11KeyInfo lastPrivateKeyAfter = privateKeysAfter.LastOrDefault(k => k.CkaId != null && k.CkaId.SequenceEqual(this.Ckaid));

                        // Generate your DN, a combination of SAN for E-Mail and a regular Dn
                        if (!string.IsNullOrEmpty(this.UserEmail))
                        {

                            // Each branch checks the key before generating. A missing key logs
                            // 14.0 with Keylable. Both generators sign with SHA-256 and return the
                            // subject and CSR bytes through out parameters.
                            if (lastPrivateKeyAfter == null)
                            {
                                this.outputstring = this.outputstring + "14.0 Key not found with specified Key:" + this.Keylable + "\r\n";
                                throw new Exception("Key not found with specified keyInfo");
                            }

                            this._selectedSlot.GenerateCsrSAN(lastPrivateKeyAfter, null, newDnEntries, this.UserEmail, HashAlgorithm.SHA256, out subject, out csr);
                        }
                        else
                        {
                            if (lastPrivateKeyAfter == null)
                            {
                                this.outputstring = this.outputstring + "14.0 Key not found with specified Key:" + this.Keylable + "\r\n";
                                throw new Exception("Key not found with specified keyInfo");
                            }

                            this._selectedSlot.GenerateCsr(lastPrivateKeyAfter, null, newDnEntries, HashAlgorithm.SHA256, out subject, out csr);
                        }
                    }
                    else
                    {
                        outputstring += "14.1 Parameter list not found.\r\n";
                    }
                }
                else
                {
                    outputstring += "14.1 Private Key not found.\r\n";
                }

                // The file name joins DevicePath, application_id and the literal suffix with no
                // separator, so DevicePath needs its own trailing separator for the file to land
                // inside that folder.
                File.WriteAllBytes(this.DevicePath + this.ServerParams.message.application_id + "jdoe" + ".csr", csr);
                outputstring += "14.2 CSR Generate successfully.\r\n";
                this.StartProgress("Please Wait...");
                Thread.Sleep(30);
                // No result from UploadCsrDwnCER is checked, so only an exception thrown by it
                // reaches the catch and makes the method return false.
                this.UploadCsrDwnCER(this.RestURL, this.DevicePath + this.ServerParams.message.application_id + ".csr",  this.txtAppNo.Text.Trim(), csr);
                csr = null;
                outputstring += "14.3 CSR Send & received cert successfully.\r\n";
                this.CloseProgress();
                flag = true;

            }
            catch (Exception ex)
            {
                flag = false;
                this.outputstring = this.outputstring + ex.Message + "\r\n";
                outputstring += "14.0 Certificate Signing Request (CSR) generation & sending error. \r\n";
                csr = null;
                // The progress window is closed here too, because the exception can come after
                // StartProgress.
                this.CloseProgress();
            }

            return flag;
        }

        /// <summary>
        /// Works like CreateCSRFromKey, but uses the key pair created since privateKeysBefore and
        /// publicKeysBefore were captured, stores its CkaId in this.Ckaid, and writes no CSR file
        /// before uploading. Returns false on a mismatched pair when the token already held private
        /// keys, when no new private key is found, or on any exception.
        /// </summary>
        private bool CreateCSRFromKeyNew()
        {
            string subject = null;
            byte[] csr = null;

            this.InputParams = new List<DnEntryDefinition>();

            bool flag = false;

            try
            {
                

                List<Pkcs11KeyInfo> privateKeysAfter = new List<Pkcs11KeyInfo>();
                List<Pkcs11KeyInfo> publicKeysAfter = new List<Pkcs11KeyInfo>();

                if (this._selectedSlot != null && this._selectedSlot.Keys != null)
                {
                    // Unlike in CreateCSRFromKey, keys of any other class land in neither list.
                    foreach (var key in this._selectedSlot.Keys)
                    {
                        // Identify private keys for the signing operation
                        if (key.CkaClass == (ulong)CKO.CKO_PRIVATE_KEY)
                            privateKeysAfter.Add(key);
                        // Identify public keys for verification operation
                        else if (key.CkaClass == (ulong)CKO.CKO_PUBLIC_KEY)
                            publicKeysAfter.Add(key);
                    }
                }

                // The new key is the first private key whose CKA_ID byte sequence is absent from
                // the earlier snapshot. The same rule picks the public key. Keys without a CKA_ID
                // are skipped, as in CreateCSRFromKey.
                Pkcs11KeyInfo newKeyPri = privateKeysAfter.FirstOrDefault(k => k.CkaId != null && !privateKeysBefore.Any(b => b.CkaId != null && b.CkaId.SequenceEqual(k.CkaId)));
                Pkcs11KeyInfo newKeyPub = publicKeysAfter.FirstOrDefault(k => k.CkaId != null && !publicKeysBefore.Any(b => b.CkaId != null && b.CkaId.SequenceEqual(k.CkaId)));

                // Example: before, one private key with CKA_ID bytes {0x01}; after, private and
                // public keys with {0x01} and {0x02}. Both new keys are the {0x02} ones, their IDs
                // match, and Ckaid becomes {0x02}.
                if (newKeyPri != null && newKeyPub != null && newKeyPri.CkaId.SequenceEqual(newKeyPub.CkaId))
                {
                    this.Ckaid = newKeyPri.CkaId;
                    this.outputstring += "14.1 New key pair successfully generated and matched." + "\r\n";
                }
                else
                {

                    // Without a matched new pair, the method stops if the token already held
                    // private keys. If it held none, the method continues with whatever newKeyPri
                    // was found, and stops below when there is none.
                    if (this.privateKeysBefore.Count > 0)
                    {
                        this.outputstring = this.outputstring + "14.1 New key pair vs existing key(" + this.privateKeysBefore.Count + ")  Not matched." + "\r\n";
                        return flag = false;

                    }
                }

                // These definitions and the filtering below are a separate copy of those in
                // CreateCSRFromKey, so a change to one list does not reach the other.
                Pkcs11AdminConfig Pkcs11AdminConfig1 = new Pkcs11AdminConfig();
                Pkcs11AdminConfig1.DnEntryDefinitions = new DnEntryDefinitions();
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.3", new DnEntryDefinition() { Name = "commonName", Oid = "2.5.4.3", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.12", new DnEntryDefinition() { Name = "title", Oid = "2.5.4.12", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.5", new DnEntryDefinition() { Name = "serialNumber", Oid = "2.5.4.5", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.6", new DnEntryDefinition() { Name = "countryName", Oid = "2.5.4.6", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.20", new DnEntryDefinition() { Name = "telephoneNumber", Oid = "2.5.4.20", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.8", new DnEntryDefinition() { Name = "stateOrProvinceName", Oid = "2.5.4.8", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.17", new DnEntryDefinition() { Name = "postalCode", Oid = "2.5.4.17", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.10", new DnEntryDefinition() { Name = "organizationName", Oid = "2.5.4.10", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.11", new DnEntryDefinition() { Name = "organizationalUnitName", Oid = "2.5.4.11", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.97", new DnEntryDefinition() { Name = "organisationidentifier", Oid = "2.5.4.97", ValueType = DnEntryValueType.Utf8String });
                Pkcs11AdminConfig1.DnEntryDefinitions.Add("2.5.4.65", new DnEntryDefinition() { Name = "Pseudonym", Oid = "2.5.4.65", ValueType = DnEntryValueType.Utf8String });

                foreach (var selProvInfo in Pkcs11AdminConfig1.DnEntryDefinitions.Values)
                {
                    this.InputParams.Add(selProvInfo);
                }

                DnEntry[] dnEntries;
                dnEntries = new DnEntry[InputParams.Count];
                int CT = 0 ;
                for (int i = 0; i < InputParams.Count; i++)
                {
                    DnEntry dnEntry = new DnEntry(InputParams[i], AddServerParamToTokenParam(InputParams[i]));

                    if (AddServerParamToTokenParam(InputParams[i]) != "")
                    {
                        dnEntries[CT] = dnEntry;
                        CT = CT + 1;
                    }
                    else if (InputParams[i].Oid == "2.5.4.65")
                    {
                        dnEntries[CT] = dnEntry;
                        CT = CT + 1;
                    }

                }
                this.InputParams = null;
      
                DnEntry[] newDnEntries;
                newDnEntries = new DnEntry[CT];
                for (int i = 0;i < CT; i++)
                {
                    newDnEntries[i] = dnEntries[i];
                }

                // A missing new private key logs 14.1 and returns false. The always-kept Pseudonym
                // entry keeps newDnEntries non-empty.
                if (newKeyPri != null )
                {
                    if (newDnEntries != null && newDnEntries.Count() > 0)
                    {

                        // Generate your DN, a combination of SAN for E-Mail and a regular Dn
                        if (!string.IsNullOrEmpty(this.UserEmail))
                        {
                            this._selectedSlot.GenerateCsrSAN(newKeyPri, null, newDnEntries, this.UserEmail, HashAlgorithm.SHA256, out subject, out csr);
                        }
                        else
                        {
                            this._selectedSlot.GenerateCsr(newKeyPri, null, newDnEntries, HashAlgorithm.SHA256, out subject, out csr);
                        }
                    }
                    else
                    {
                        outputstring += "14.1 Parameter list not found.\r\n";
                    }
                }
                else
                {
                    outputstring += "14.1 Private Key not found.\r\n";
                    return flag = false;
                }

                outputstring += "14.2 CSR Generate successfully.\r\n";
                this.StartProgress("Please Wait...");
                Thread.Sleep(30);
                // As in CreateCSRFromKey, after this point only an exception from UploadCsrDwnCER
                // makes the method return false.
                this.UploadCsrDwnCER(this.RestURL, this.DevicePath + this.ServerParams.message.application_id + ".csr", this.txtAppNo.Text.Trim(), csr);
                csr = null;
                outputstring += "14.3 CSR Send & received cert successfully.\r\n";
                this.CloseProgress();
                flag = true;

            }
            catch (Exception ex)
            {
                flag = false;
                this.outputstring = this.outputstring + ex.Message + "\r\n";
                // This catch logs 14.2, where CreateCSRFromKey logs 14.0, which keeps the two
                // failures apart in the log.
                outputstring += "14.2 Certificate Signing Request (CSR) generation & sending error. \r\n";
                csr = null;
                this.CloseProgress();
            }

            return flag;
        }



        /// <summary>
        /// Copies from the stream's current position to its end into a new file, replacing any
        /// existing file at that path. Only the target stream is disposed, so the caller still owns
        /// fileStream.
        /// </summary>
        private static void SaveFile(string downloadedFileSaveLocation, Stream fileStream)
        {
            using (FileStream targetStream = File.Create(downloadedFileSaveLocation))
            {
                fileStream.CopyTo(targetStream);
            }
        }

        /// <summary>
        /// FileInfo.DirectoryName is null for a root path such as "C:\", which raises the
        /// exception. Otherwise CreateDirectory builds every missing level and does nothing if the
        /// folder already exists.
        /// </summary>
        private void CreateDirectoryForSaveLocation(string downloadedFileSaveLocation)
        {
            var downloadedFileInfo = new System.IO.FileInfo(downloadedFileSaveLocation);
            if (downloadedFileInfo.DirectoryName == null)
                throw new Exception("Save location directory could not be determined");

            System.IO.Directory.CreateDirectory(downloadedFileInfo.DirectoryName);
        }

        /// <summary>
        /// The boundary is ten dashes plus the GUID in "N" format, 32 hex digits with no hyphens.
        /// The same string goes to GetMultipartFormData and into the Content-Type header, so the
        /// body and the header agree. PostForm sends the form and returns the response.
        /// </summary>
        public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters)
        {
            String formDataBoundary = String.Format("----------{0:N}", Guid.NewGuid());
            String contentType = "multipart/form-data; boundary=" + formDataBoundary;

            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

            return PostForm(postUrl, userAgent, contentType, formData);
        }
    }
}
