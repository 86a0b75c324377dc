/*
 * Imports an RSA key pair and its certificate from PFX bytes into the selected PKCS#11 token, and
 * reports progress to a set of REST endpoints. ImportPfxCertificatemToken opens the PFX with an
 * exportable key and reads the RSA parameters out of the key's XML form through XmlGetValue. It
 * fills config-driven attribute templates and creates the private key, then the public key, then
 * the certificate object on _selectedSlot, adding a numbered step line to outputstring after each
 * one. The static *API methods serialize an AppID report from shared static fields
 * (TokenSerialNumber, TokenName, CurrentCerStep, RespCode) and POST it as JSON to url plus a fixed
 * endpoint suffix. GetcerAPI fetches and downloads the certificate file, and Mainfrm_Load runs the
 * whole flow while the form stays hidden.
 */
using Microsoft.Win32;
using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Net.Pkcs11Interop.HighLevelAPI.MechanismParams;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml;
using IxbeVik.Models;
using Org.BouncyCastle;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Pkcs;

namespace IxbeVik
{
    public partial class Mainfrm : Form
    {
        /// <summary>
        /// Returns true only when the certificate object is created; a failed PFX parse, key read
        /// or object creation returns false with the reason appended to outputstring. The public
        /// key step is the exception: its errors are logged and execution goes on, so a failed
        /// public key import can still end in true. TokenPin is used to log in again before the
        /// certificate is written. Keylable, Ckaid_Ren and Ckaid are form fields, so they are set
        /// here as side effects.
        /// </summary>
        private bool ImportPfxCertificatemToken(string strCertPwd, byte[] fileContent, string TokenPin)
        {
            // Starts false so every early return and caught failure reports failure; only the
            // successful certificate creation sets it to true.
            bool resstatus = false;
            Random random = new Random();
            // The label keeps at most the first 10 characters of UserName. For example, "AB CD
            // EFGHIJK" (13 chars) becomes "AB CD EFGH", and stripping spaces and adding a number
            // gives something like "ABCDEFGH42".
            string userNameSmall = (UserName.Length > 10) ? UserName.Substring(0, 10) : UserName;
            // Random.Next(1, 99) excludes its upper bound, so the suffix is 1 to 98. The same
            // label is written on both key objects so they carry a matching CKA_LABEL.
            Keylable = userNameSmall.Replace(" ", "") + random.Next(1, 99);
            //CKA_ID 
            long ckaidTicks = DateTime.UtcNow.Ticks;
            // Holds the UTC tick count (100 ns units) at import time; it is the KeyID value the
            // report methods send as Ckaid_Ren.
            Ckaid_Ren = ckaidTicks;
            // Cleared so that the value ImportPfxCERmToken reads later is the one in place after
            // GetCkaidForEncrymtoken runs, not a leftover from an earlier import.
            Ckaid = null;
            try
            {
                string certPfxFileName = PfxCertFileName;
                X509Certificate2 pfxCertificate = null;
                try
                {
                    // Exportable is needed because the private key is exported below through
                    // ToXmlString(true). Without the flag that export would fail and no key
                    // parameters could be read.
                    pfxCertificate = new X509Certificate2(fileContent, strCertPwd, X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    // A wrong password or corrupt PFX ends here, before anything is written to the
                    // token.
                    outputstring += "Failed to parse the pfx certificate file! Message:";
                    outputstring += ex.Message + ".\r\n";
                    return resstatus;
                }

                #region create
                // Runs before any object is created, so whatever it reads reflects the token as it
                // was before this import.
                Readexistingkeys();

                //private key import
                string privatekey = pfxCertificate.PrivateKey.ToXmlString(true);

                //value xml decode         
                byte[] modulus = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/Modulus"));
                // The XML form stores each RSA parameter as base64 of a big-endian unsigned
                // integer, the same byte order the PKCS#11 big-integer attributes expect, so the
                // bytes are passed on unchanged.
                byte[] exponent = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/Exponent"));
                // D, P, Q, DP, DQ and InverseQ are present only because ToXmlString was called
                // with true (include private parameters). A missing node makes XmlGetValue throw,
                // which the outer catch turns into a false return.
                byte[] d = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/D"));
                byte[] p = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/P"));
                byte[] q = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/Q"));
                byte[] dp = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/DP"));
                byte[] dq = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/DQ"));
                byte[] qInv = Convert.FromBase64String(this.XmlGetValue(privatekey, "/RSAKeyValue/InverseQ"));
                // DER encoding of the certificate alone; it is passed to ImportPfxCERmToken to
                // build the certificate object after both keys exist.
                byte[] CERvalue = pfxCertificate.GetRawCertData();
                IObjectAttributeFactory objectAttributeFactory = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;
                // The template comes from configuration, so which attributes exist depends on the
                // config; the loop only overwrites values for types it recognizes and leaves any
                // other attribute with its default.
                List<Tuple<IObjectAttribute, ClassAttribute>> privKeyAttributes = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PrivateKeyAttributes, (ulong)CKK.CKK_RSA);
                // Each matching entry is replaced with a new tuple and keeps its ClassAttribute,
                // because the later filter reads GeneratePfxSetByDefault from that config half.
                for (int i = 0; i < privKeyAttributes.Count; i++)
                {
                    IObjectAttribute attr = privKeyAttributes[i].Item1;
                    ClassAttribute cfg = privKeyAttributes[i].Item2;
                    if (attr.Type == (uint)CKA.CKA_CLASS)
                    {
                        // CKA_CLASS is forced to CKO_PRIVATE_KEY whatever the config default, so
                        // the created object is always a private key.
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PRIVATE_KEY), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_TOKEN)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_TOKEN, true), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_PRIVATE)
                    {
                        // CKA_PRIVATE true means the token shows the key only in a logged-in user
                        // session.
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_PRIVATE, true), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_MODIFIABLE)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_MODIFIABLE, true), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_LABEL)
                    {
                        // ASCII encoding replaces any non-ASCII character of the user name with
                        // '?' in the label bytes.
                        byte[] labelBytes = Encoding.ASCII.GetBytes(Keylable);
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_LABEL, labelBytes), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_KEY_TYPE)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_SIGN)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_SIGN, true), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_DECRYPT)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_DECRYPT, true), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_MODULUS)
                    {
                        // Modulus and public exponent are stored on the private key as well, taken
                        // from the same byte arrays used for the public key, so both objects
                        // describe one key pair.
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_MODULUS, modulus), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_PUBLIC_EXPONENT)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_PUBLIC_EXPONENT, exponent), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_PRIVATE_EXPONENT)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_PRIVATE_EXPONENT, d), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_PRIME_1)
                    {
                        // PRIME_1/PRIME_2/EXPONENT_1/EXPONENT_2/COEFFICIENT are the CRT parameters
                        // P, Q, DP, DQ and InverseQ, in that order.
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_PRIME_1, p), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_PRIME_2)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_PRIME_2, q), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_EXPONENT_1)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_EXPONENT_1, dp), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_EXPONENT_2)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_EXPONENT_2, dq), cfg);
                    }
                    else if (attr.Type == (uint)CKA.CKA_COEFFICIENT)
                    {
                        privKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_COEFFICIENT, qInv), cfg);
                    }
                }
                // Only attributes whose config has GeneratePfxSetByDefault set are sent; a
                // recognized attribute that is filled above but not flagged is dropped here.
                List<IObjectAttribute> attrPrivKeys = new List<IObjectAttribute>();
                foreach (Tuple<IObjectAttribute, ClassAttribute> attr in privKeyAttributes)
                    if (attr.Item2.GeneratePfxSetByDefault) attrPrivKeys.Add(attr.Item1);

                // A failure here skips the public key and certificate steps and goes to the outer
                // catch, so no public key or certificate object is created for this attempt.
                _selectedSlot.CreateObject(attrPrivKeys);
                outputstring += "08.0  Import Private Key.\r\n";
                #endregion create

                #region public Key import
                // This inner try keeps a public key failure from stopping the certificate import;
                // the private key created above is not removed when this step fails.
                try
                {
                    
                    //public key 
                    List<Tuple<IObjectAttribute, ClassAttribute>> PublicKeyAttributes = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PublicKeyAttributes, (ulong)CKK.CKK_RSA);
                    for (int i = 0; i < PublicKeyAttributes.Count; i++)
                    {
                        IObjectAttribute attr = PublicKeyAttributes[i].Item1;
                        ClassAttribute cfg = PublicKeyAttributes[i].Item2;
                        if (attr.Type == (uint)CKA.CKA_CLASS)
                        {
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PUBLIC_KEY), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_TOKEN)
                        {
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_TOKEN, true), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_PRIVATE)
                        {
                            // CKA_PRIVATE false lets the public key be read without logging in,
                            // unlike the private key above.
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_PRIVATE, false), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_LABEL)
                        {
                            byte[] labelBytes = Encoding.ASCII.GetBytes(Keylable);
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_LABEL, labelBytes), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_KEY_TYPE)
                        {
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_ENCRYPT)
                        {
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_ENCRYPT, true), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_VERIFY)
                        {
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_VERIFY, true), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_MODULUS)
                        {
                            // Uses the modulus and exponent taken from the PFX private key, so the
                            // public object matches the private one created above.
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_MODULUS, modulus), cfg);
                        }
                        else if (attr.Type == (uint)CKA.CKA_PUBLIC_EXPONENT)
                        {
                            PublicKeyAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(objectAttributeFactory.Create(CKA.CKA_PUBLIC_EXPONENT, exponent), cfg);
                        }
                    }
                    // Filtered by GeneratePfxSetByDefault, the same rule used for the private key
                    // attributes.
                    List<IObjectAttribute> attrPubKeys = new List<IObjectAttribute>();
                    foreach (Tuple<IObjectAttribute, ClassAttribute> attr in PublicKeyAttributes)
                        if (attr.Item2.GeneratePfxSetByDefault) attrPubKeys.Add(attr.Item1);
                    _selectedSlot.CreateObject(attrPubKeys);
                    outputstring += "09.0  Import Public Key.\r\n";
                }
                catch
                {
                    // resstatus is already false here; the certificate step below can still set it
                    // to true.
                    resstatus = false;
                    outputstring += "09.0  Public Key function issue Try again -- .\r\n";
                }

                #endregion public Key import

                try
                {
                    // An error from Logout is ignored, so a slot that is not logged in still goes
                    // on to the fresh user login.
                    _selectedSlot.Logout();
                }
                catch { }
                // Logs in as CKU_USER with the PIN as UTF-8 bytes. A wrong PIN throws into the
                // outer catch, after both keys may already have been created.
                _selectedSlot.Login(CKU.CKU_USER, ConvertUtils.Utf8StringToBytes(TokenPin));
                // Reload runs after login, and GetCkaidForEncrymtoken runs after Reload, before
                // the certificate attributes are built from Ckaid.
                _selectedSlot.Reload();
                GetCkaidForEncrymtoken();

                // Builds the certificate attribute template from the file name taken from
                // PfxCertFileName, the DER bytes and the current Ckaid.
                List<Tuple<IObjectAttribute, ClassAttribute>> objects = _selectedSlot.ImportPfxCERmToken(certPfxFileName, CERvalue, Ckaid);
                
                if (_selectedSlot == null) outputstring += "Slot not loaded.\r\n";
                if (objects == null) outputstring += "Object Attributes not found.\r\n";

                // The certificate template is filtered by CreateSetByDefault, not by
                // GeneratePfxSetByDefault as the key templates are.
                List<IObjectAttribute> attrs = new List<IObjectAttribute>();
                foreach (Tuple<IObjectAttribute, ClassAttribute> attr in objects)
                    if (attr.Item2.CreateSetByDefault) attrs.Add(attr.Item1);

                _selectedSlot.CreateObject(attrs);
                // Reached only after the certificate CreateObject call returns without throwing.
                resstatus = true;
                outputstring += "10.0  Import encryption certificate .\r\n";
            }
            catch (Exception ex)
            {
                resstatus = false;
                // Any exception from key reading, the private key, login, reload or the
                // certificate step lands here, and its message is appended to the running log.
                outputstring = outputstring + ex.Message + ".\r\n";
            }
            return resstatus;
        }

        /// <summary>
        /// Returns the text of the first node matching the XPath strNoteName. If no node matches,
        /// SelectSingleNode yields null and reading InnerText throws.
        /// </summary>
        private string XmlGetValue(string strXml, string strNoteName)
        {
            XmlDocument xmldoc = new XmlDocument();
            // With a null resolver, external references in the XML (such as a DTD) are not fetched
            // while loading.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(strXml);
            XmlNode xmlnode = xmldoc.SelectSingleNode(strNoteName);
            return xmlnode.InnerText;
        }
        /// <summary>
        /// The form runs as a hidden one-shot job: it takes the application number and challenge
        /// code from Program, runs DSCGen when the number is not empty, writes the collected
        /// outputstring to the log and closes itself.
        /// </summary>
        private void Mainfrm_Load(object sender, EventArgs e)
        {
            ApplicationNo = Program.APPNo;
            ChallengeCode = Program.ChCode;
            txtAppNo.Text = ApplicationNo;
            textBoxChallenge_Code.Text = ChallengeCode;
            ut.LogError("6.1 Your Application Id :" + Program.APPNo + ", DSC main process start.");
            // Hidden before DSCGen so the form itself is not shown while the process runs;
            // DSCGen's own dialogs can still appear.
            this.Visible = false;
            if (ApplicationNo != "")
                DSCGen(ApplicationNo, ChallengeCode);

            // outputstring collects the step lines appended by methods such as
            // ImportPfxCertificatemToken and GetcerAPI; it is logged once here as one block.
            ut.LogError(outputstring);
            this.Close();
        }

        private void BtnGenerateKeyPair_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Modifiers must equal Control exactly, so Ctrl+Shift combinations do not match. For a
        /// match the key is marked handled and the selection collapsed to zero length.
        /// </summary>
        private void txtAppNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control)
            {
                e.Handled = true;
                txtAppNo.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes, not the UTF-16 chars; for example "ab" becomes bytes 0x61 0x62
        /// and the result "YWI=".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// POSTs the report to url + "getdscdownloadcomplete" and returns the trimmed response
        /// body. There is no catch, so network or HTTP errors reach the caller as exceptions.
        /// Because the method is static, TokenSerialNumber, TokenName, CurrentCerStep and RespCode
        /// must be static members of Mainfrm.
        /// </summary>
        public static string SucessAPI(string url, string ApplicationNo, string Logs, long Ckaid_Ren)
        {
            // url is joined directly to the endpoint name, so it must already end with the path
            // separator.
            string apiUrl = url + "getdscdownloadcomplete";
            AppID report = new AppID();
            report.applicationid = ApplicationNo;
            report.token_serial_no = TokenSerialNumber;
            // Only this report adds the "U-" prefix to the token name; the failure reports send
            // TokenName without it.
            report.token_name = "U-"+ TokenName;
            report.logs = Logs;
            // The parameter Ckaid_Ren hides the instance field of the same name, which a static
            // method cannot read anyway.
            report.KeyID = Ckaid_Ren;
            report.CerStep = CurrentCerStep;
            report.ResponseCode = RespCode;

            var serializer = new JavaScriptSerializer();
            string serializedResult = serializer.Serialize(report);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            httpWebRequest.Method = "POST";
            var utf8Encoding = new UTF8Encoding();
            byte[] bodyBytes = utf8Encoding.GetBytes(serializedResult);
            // ContentLength is set from the encoded byte count, not the string length, so
            // non-ASCII text in Logs is measured correctly.
            httpWebRequest.ContentLength = bodyBytes.Length;
            httpWebRequest.ContentType = "application/json";

            // 45-second limits for the connection and for stream reads, longer than the 30 seconds
            // used by the failure reports.
            httpWebRequest.Timeout = 45000;
            httpWebRequest.ReadWriteTimeout = 45000;

            using (var streamWriter = httpWebRequest.GetRequestStream())
            {
                streamWriter.Write(bodyBytes, 0, bodyBytes.Length);
            }
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string returnstring = sr.ReadToEnd().Trim();
                sr.Close();
                return returnstring;
            }
        }

        /// <summary>
        /// Reports a failed download to "getdscdownloadfailed". Only WebException is caught: the
        /// error body, if any, is logged, a connection dialog is shown and "" is returned. Other
        /// exception types propagate.
        /// </summary>
        public static string DSCFailedAPI(string url, string ApplicationNo, string Logs, long Ckaid_Ren)
        {
            string apiUrl = url + "getdscdownloadfailed";
            Utility utt = new Utility();
            AppID report = new AppID();
            report.applicationid = ApplicationNo;
            report.token_serial_no = TokenSerialNumber;
            report.token_name = TokenName;
            report.logs = Logs;
            report.KeyID = Ckaid_Ren;
            report.CerStep = CurrentCerStep;
            report.ResponseCode = RespCode;

            var serializer = new JavaScriptSerializer();
            string serializedResult = serializer.Serialize(report);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            httpWebRequest.Method = "POST";
            var utf8Encoding = new UTF8Encoding();
            byte[] bodyBytes = utf8Encoding.GetBytes(serializedResult);
            httpWebRequest.ContentLength = bodyBytes.Length;
            httpWebRequest.ContentType = "application/json";

            httpWebRequest.Timeout = 30000;
            httpWebRequest.ReadWriteTimeout = 30000;
            try
            {
                using (var streamWriter = httpWebRequest.GetRequestStream())
                {
                    streamWriter.Write(bodyBytes, 0, bodyBytes.Length);
                }
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    string returnstring = sr.ReadToEnd().Trim();
                    sr.Close();
                    return returnstring;
                }
            }
            catch (WebException ex)
            {
                // A WebException from an HTTP error status carries a Response whose body is
                // logged; a timeout or DNS failure has no Response, so only the message is logged
                // below.
                if (ex.Response != null)
                {
                    using (var responseStream = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        string responseText = responseStream.ReadToEnd();
                        utt.LogError("API ERROR RESPONSE: " + responseText);
                    }
                }

                MessageBox.Show(
            "Network connection error detected.\nPlease check your network connection and try again.",
            "Connection Error",
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning
                        );

                utt.LogError("NETWORK ERROR: " + ex.Message);
                // An empty string is the failure signal, and callers cannot tell it apart from a
                // server that answered with an empty body.
                return "";
            }
        }

        /// <summary>
        /// Posts to the same "apifailed" endpoint as APIFailed, but sets no timeouts, so
        /// HttpWebRequest defaults apply (100 s for Timeout). It has no catch, so any failure
        /// throws to the caller.
        /// </summary>
        public static string APIFailed_Del(string url, string ApplicationNo, string Logs, long Ckaid_Ren, string Apifail)
        {
            string apiUrl = url + "apifailed";
            AppID report = new AppID();
            report.applicationid = ApplicationNo;
            report.token_serial_no = TokenSerialNumber;
            // The failure label is joined onto the token name, e.g. TokenName "X" and Apifail
            // "getcer" send "X-getcer".
            report.token_name = TokenName+"-"+Apifail;
            report.logs = Logs;
            report.KeyID = Ckaid_Ren;
            report.CerStep = CurrentCerStep;
            report.ResponseCode = RespCode;

            var serializer = new JavaScriptSerializer();
            string serializedResult = serializer.Serialize(report);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            httpWebRequest.Method = "POST";
            var utf8Encoding = new UTF8Encoding();
            byte[] bodyBytes = utf8Encoding.GetBytes(serializedResult);
            httpWebRequest.ContentLength = bodyBytes.Length;
            httpWebRequest.ContentType = "application/json";
            
            using (var streamWriter = httpWebRequest.GetRequestStream())
            {
                streamWriter.Write(bodyBytes, 0, bodyBytes.Length);
            }
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string returnstring = sr.ReadToEnd().Trim();
                sr.Close();
                return returnstring;
            }
        }

        /// <summary>
        /// Same report and endpoint as APIFailed_Del, but with 30-second timeouts and WebException
        /// handling. The response is logged and returned without Trim, unlike the other report
        /// methods.
        /// </summary>
        public static string APIFailed(string url, string ApplicationNo, string Logs, long Ckaid_Ren, string Apifail)
        {
            string apiUrl = url + "apifailed";
            Utility utt= new Utility();
            AppID report = new AppID();
            report.applicationid = ApplicationNo;
            report.token_serial_no = TokenSerialNumber;
            report.token_name = TokenName + "-" + Apifail;
            report.logs = Logs;
            report.KeyID = Ckaid_Ren;
            report.CerStep = CurrentCerStep;
            report.ResponseCode = RespCode;

            var serializer = new JavaScriptSerializer();
            string serializedResult = serializer.Serialize(report);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            httpWebRequest.Method = "POST";
            var utf8Encoding = new UTF8Encoding();
            byte[] bodyBytes = utf8Encoding.GetBytes(serializedResult);
            httpWebRequest.ContentLength = bodyBytes.Length;
            httpWebRequest.ContentType = "application/json";

            httpWebRequest.Timeout = 30000;
            httpWebRequest.ReadWriteTimeout = 30000;
            try
            {
                using (var streamWriter = httpWebRequest.GetRequestStream())
                {
                    streamWriter.Write(bodyBytes, 0, bodyBytes.Length);
                }
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var responseStream = new StreamReader(response.GetResponseStream()))
                    {
                        string responseText = responseStream.ReadToEnd();
                        // Every response body, including a successful one, goes to the error log
                        // under the "RESPONSE:" prefix.
                        utt.LogError("RESPONSE: " + responseText);
                        return responseText;
                    }
                        
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var responseStream = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        string responseText = responseStream.ReadToEnd();
                        utt.LogError("API ERROR RESPONSE: " + responseText);
                    }
                }

                MessageBox.Show(
            "Network connection error detected.\nPlease check your network connection and try again.",
            "Connection Error",
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning
                        );

                utt.LogError("NETWORK ERROR: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Instance method for the P12 path. Its report carries no KeyID or CerStep. The bare catch
        /// turns every exception, not only WebException, into an empty string.
        /// </summary>
        public string SucessP12API(string url, string ApplicationNo, string Logs)
        {
            string apiUrl = url + "getp12downloadNow";
            AppID report = new AppID();
            report.applicationid = ApplicationNo;
            report.token_serial_no = TokenSerialNumber;
            report.token_name = TokenName;
            report.logs = Logs;
            report.ResponseCode = RespCode;

            var serializer = new JavaScriptSerializer();
            string serializedResult = serializer.Serialize(report);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            httpWebRequest.Method = "POST";
            var utf8Encoding = new UTF8Encoding();
            byte[] bodyBytes = utf8Encoding.GetBytes(serializedResult);
            httpWebRequest.ContentLength = bodyBytes.Length;
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Timeout = 30000;
            httpWebRequest.ReadWriteTimeout = 30000;

            try
            {
                using (var streamWriter = httpWebRequest.GetRequestStream())
                {
                    streamWriter.Write(bodyBytes, 0, bodyBytes.Length);
                }
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    string returnstring = sr.ReadToEnd().Trim();
                    sr.Close();
                    return returnstring;
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The request stream is written before the try, so a failure to connect or send throws to
        /// the caller. Only a WebException raised while reading the response is caught and turned
        /// into "".
        /// </summary>
        public string PfxP12FailedAPI(string url, string ApplicationNo, string Logs)
        {
            string apiUrl = url + "getp12downloadNowfailed";
            Utility utt = new Utility();
            AppID report = new AppID();
            report.applicationid = ApplicationNo;
            report.token_serial_no = TokenSerialNumber;
            report.token_name = TokenName;
            report.logs = Logs;
            report.ResponseCode = RespCode;
            var serializer = new JavaScriptSerializer();
            string serializedResult = serializer.Serialize(report);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            httpWebRequest.Method = "POST";
            var utf8Encoding = new UTF8Encoding();
            byte[] bodyBytes = utf8Encoding.GetBytes(serializedResult);
            httpWebRequest.ContentLength = bodyBytes.Length;
            httpWebRequest.ContentType = "application/json";

            httpWebRequest.Timeout = 30000;
            httpWebRequest.ReadWriteTimeout = 30000;

            using (var streamWriter = httpWebRequest.GetRequestStream())
            {
                streamWriter.Write(bodyBytes, 0, bodyBytes.Length);
            }
            try
            {
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    string returnstring = sr.ReadToEnd().Trim();
                    sr.Close();
                    return returnstring;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var responseStream = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        string responseText = responseStream.ReadToEnd();
                        utt.LogError("API ERROR RESPONSE: " + responseText);
                    }
                }

                MessageBox.Show(
            "Network connection error detected.\nPlease check your network connection and try again.",
            "Connection Error",
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning
                        );

                utt.LogError("NETWORK ERROR: " + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Requests the certificate for ApplicationNo and ChallengeCode, and on success downloads
        /// the file into UserCERcontent and sets PfxCertFileName. It returns false when the
        /// response cannot be parsed or its status is "false" in any letter case. Otherwise it
        /// returns true, even when no certificate URL was given.
        /// </summary>
        private bool GetcerAPI()
        {


            APIUrl = RestURL + "getcertificate";
            Applicant Send = new Applicant();
            Send.Application_id = ApplicationNo;
            Send.Challenge_Code = ChallengeCode;
            var serializer = new JavaScriptSerializer();
            string serializedResult = serializer.Serialize(Send);
            // The progress window is shown around the synchronous POST and closed before the
            // response is parsed, so the error dialogs below are not hidden behind it.
            this.StartProgress("Loading...");
            Thread.Sleep(50);
            String Resulstring = POST(APIUrl, serializedResult);
            var deserializer = new JavaScriptSerializer();
            // A fresh object replaces any earlier response; if deserialization throws, GetcertRep
            // stays this empty instance.
            GetcertRep = new GetcertResponce();
            CloseProgress();
            try
            {
                GetcertRep = deserializer.Deserialize<GetcertResponce>(Resulstring);
            }
            catch (Exception)
            {
                outputstring += "09.1 Encryption API response failed. Please check network connection.\r\n";
                MessageBox.Show("Dear subscriber  API response failed. Check network connection.\r\n", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // ToUpper makes the check case-insensitive, so "false", "False" and "FALSE" all take
            // the failure branch.
            if (GetcertRep.status.ToUpper() == "FALSE")
            {
                // The message includes the common name from IssunceParams, which must already be
                // filled by an earlier step.
                outputstring = outputstring + "09.1 " + IssunceParams.message.commonName.ToString() + "\r\n" + GetcertRep.message.ToString() + "\r\n";
                MessageBox.Show("Dear subscriber " + IssunceParams.message.commonName.ToString() + "\r\n" + GetcertRep.message.ToString(), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            else
            {
                if (!string.IsNullOrEmpty(GetcertRep.Certfile))
                {
                    // Backslashes are removed to undo JSON-escaped slashes, e.g. "a\/b\/c.cer"
                    // becomes "a/b/c.cer".
                    string certUrl = GetcertRep.Certfile.Replace("\\", "");
                    // The file name is the text after the last '/', e.g. "c.cer";
                    // ImportPfxCertificatemToken later reads it as certPfxFileName.
                    PfxCertFileName = certUrl.Split('/').Last();

                    // Cleared first so content from an earlier call does not remain if
                    // DownloadFile throws.
                    UserCERcontent = null;
                    UserCERcontent = DownloadFile(certUrl);
                }
                else outputstring += "CER json empty.\r\n";
                // Logged on both branches, so this step line appears even when the URL was empty.
                outputstring += "09. Get CER Content.\r\n";
                return true;
            }
        }

        /// <summary>
        /// Shows the TokenLog dialog modally and returns its txtpin value after the dialog is
        /// disposed. Any exception returns null, so callers must handle null as well as whatever
        /// the dialog leaves in txtpin.
        /// </summary>
        private string GetTokenPin()
        {
            try
            {
                TokenLog Newform = new TokenLog();
                this.MdiParent = this.MdiParent;
                Newform.ShowDialog();
                Newform.Dispose();
                return Newform.txtpin;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the value of the first "CN" entry in a comma-separated subject string, or an
        /// empty string when there is none. For example, "CN=Test User, O=Org" yields "Test User".
        /// </summary>
        private static string SubstringCN(string value)
        {
            string CN = string.Empty;
            string[] SubjectArray = value.Split(',');
            foreach (string param in SubjectArray)
            {
                var line = param;
                // Splitting on every '=' keeps only the text up to the second '=' as the value.
                // Splitting the subject on ',' also cuts a value that contains a comma.
                string[] splited = line.Split('=');

                // Parts without '=' are skipped.
                if (splited.Length < 2) { }
                else
                {
                    var key = splited[0].Trim();
                    var val = splited[1].Trim();
                    // The key must be exactly "CN" after trimming; a lowercase "cn" does not
                    // match.
                    if (splited[0].Trim() == "CN")
                    {
                        CN = splited[1].Trim();
                        // Stops at the first match, so a later CN entry in the same subject is
                        // ignored.
                        break;
                    }
                }
            }
            return CN;
        }
    }
}
