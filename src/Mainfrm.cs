/*
 * Requests a signing certificate for a CSR and fetches root, CA and sub-CA certificates, then
 * writes certificates and RSA keys onto a PKCS#11 token slot. UploadCsrDwnCER posts the CSR as
 * multipart form data, reads a JSON reply naming the certificate's path, and downloads that
 * certificate to disk or into memory. The *CerDwn methods download a certificate into the shared
 * CERfilecontent field, and the matching Import* method reads it from there and creates the object
 * on _selectedSlot. ImportPfxCertificate loads a PFX from DevicePath and creates a private key, a
 * public key and a certificate that share one generated CKA_ID. Progress, failure notes and step
 * markers are appended to the shared outputstring log instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto;

using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Net.Http;

namespace IxbeVik
{
    public partial class Mainfrm : Form
    {
        #region Upload Csr File
        /// <summary>
        /// Reads the CSR file from disk, uploads it, and saves the returned certificate as
        /// DevicePath + CertFileName. Because the two are joined by plain concatenation, DevicePath
        /// must already end with a path separator.
        /// </summary>
        private void UploadCsrDwnCER(string postURL, string csrfilepath, string applicationId)
        {
            // Apifail records which API step is running; it is set before any work, so it names
            // this step even if a later line throws.
            Apifail = "getcsrfile";
            StartProgress("Loading...");
            System.Threading.Thread.Sleep(50);

            // The whole file is read into one buffer sized from fs.Length, so the CSR is held in
            // memory before the upload starts.
            FileStream fs = new FileStream(csrfilepath, FileMode.Open, FileAccess.Read);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();

            // The form has two fields: a text field "applicationid" and a file part named "test"
            // whose filename is the CSR's own file name.
            Dictionary<string, object> postParameters = new Dictionary<string, object>();
            postParameters.Add("applicationid", applicationId);
            postParameters.Add("test", new FileParameter(data, Path.GetFileName(csrfilepath)));
            string userAgent = "Someone";
            // The response is read fully into a string and then closed. An empty body skips
            // parsing and only adds a note to the log.
            HttpWebResponse webResponse = MultipartFormDataPost(postURL, userAgent, postParameters);

            StreamReader responseReader = new StreamReader(webResponse.GetResponseStream());
            string jsonResult = responseReader.ReadToEnd();
            webResponse.Close();
            CloseProgress();
            if (!string.IsNullOrEmpty(jsonResult))
            {
                var js = new JavaScriptSerializer();
                ResData cerResult = js.Deserialize<ResData>(jsonResult);
                // Any backslashes left in cerpath are removed. For example, "a\/b\/c.cer" becomes
                // "a/b/c.cer" before it is used as a URL.
                string url = cerResult.message.cerpath.Replace("\\", "");
                // The certificate's file name is the last segment after '/'. For example,
                // ".../certs/user.cer" gives "user.cer", which later import steps read from
                // CertFileName.
                CertFileName = url.Split('/').Last();

                using (WebClient Client = new WebClient())
                {
                    // The download overwrites any file already at that path. WebClient is disposed
                    // as soon as the download finishes.
                    Client.DownloadFile(url, DevicePath + CertFileName);
                }
            }
            else
                outputstring += "CER json empty.\r\n";
        }
        /// <summary>
        /// In-memory variant that takes the CSR bytes directly. The upload filename becomes
        /// "&lt;applicationId&gt;.csr", no progress display is shown, and the certificate bytes go
        /// into UserCERcontent instead of a file.
        /// </summary>
        private void UploadCsrDwnCER(string postURL, string csrfilepath, string applicationId, byte[] data)
        {
            Dictionary<string, object> postParameters = new Dictionary<string, object>();
            postParameters.Add("applicationid", applicationId);
            // For example, applicationId "1234" gives the upload filename "1234.csr".
            postParameters.Add("test", new FileParameter(data, applicationId.ToString() + ".csr"));
            string userAgent = "Someone";
            HttpWebResponse webResponse = MultipartFormDataPost(postURL, userAgent, postParameters);

            StreamReader responseReader = new StreamReader(webResponse.GetResponseStream());
            string jsonResult = responseReader.ReadToEnd();
            webResponse.Close();
            if (!string.IsNullOrEmpty(jsonResult))
            {
                var js = new JavaScriptSerializer();
                ResData cerResult = js.Deserialize<ResData>(jsonResult);
                string url = cerResult.message.cerpath.Replace("\\", "");
                CertFileName = url.Split('/').Last();

                // UserCERcontent is cleared first, so the field never holds the previous
                // certificate while the new download is under way.
                UserCERcontent = null;
                UserCERcontent = DownloadFile(url);
            }
            else
                outputstring += "14.2 CER json empty.\r\n";
        }
        /// <summary>
        /// Builds a multipart/form-data body in memory. Each parameter is written as a boundary
        /// line, a Content-Disposition header, a blank line and the value, and the body ends with
        /// "--boundary--". Text is turned into bytes through the shared encoding field.
        /// </summary>
        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            Stream formDataStream = new System.IO.MemoryStream();
            // A CRLF goes between parts but not before the first one. With two parameters, the
            // body is "--B ... value\r\n--B ... file bytes\r\n--B--\r\n".
            bool needsCLRF = false;

            foreach (var param in postParameters)
            {
                // Thanks to feedback from commenters, add a CRLF to allow multiple parameters to be added.
                // Skip it on the first parameter, add it to subsequent parameters.
                if (needsCLRF)
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));

                needsCLRF = true;

                // File parts also get a filename and a Content-Type. If FileName is null the key
                // is used as the filename, and if ContentType is null the part is sent as
                // application/octet-stream.
                if (param.Value is FileParameter)
                {
                    FileParameter fileToUpload = (FileParameter)param.Value;

                    // Add just the first part of this param, since we will write the file data directly to the Stream
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                        boundary,
                        param.Key,
                        fileToUpload.FileName ?? param.Key,
                        fileToUpload.ContentType ?? "application/octet-stream");

                    // Only the header is encoded as text. The file bytes are written raw on the
                    // next step, so binary content is not changed by the encoding.
                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

                    // Write the file data directly to the Stream, rather than serializing it to a string.
                    formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);

                }
                else
                {
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + boundary + "--\r\n";
            // The footer begins with CRLF to end the last part, and the trailing "--" after the
            // boundary marks the end of the form.
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // Dump the Stream into a byte[]
            formDataStream.Position = 0;
            // Position is reset to 0 so that Read copies the whole body from its start into an
            // array of exactly the stream's length.
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }
        /// <summary>
        /// Sends formData as a POST and returns the response, which the caller must close. The
        /// endpoint is always postUrl with "getcsrfile" appended.
        /// </summary>
        private static HttpWebResponse PostForm(string postUrl, string userAgent, string contentType, byte[] formData)
        {
            // These ServicePointManager settings apply to the whole process, so later requests
            // also use TLS 1.1 or 1.2 and the 100-continue handshake.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11
            | SecurityProtocolType.Tls12;
            
            // The suffix is joined without a separator. A base URL ending in "/" gives
            // ".../getcsrfile", while one without a trailing slash merges into its last path
            // segment.
            Uri url = new Uri(postUrl + "getcsrfile");
            var request = WebRequest.Create(url) as HttpWebRequest;

            // Set up the request properties.
            request.Method = "POST";
            request.ContentType = contentType;
            request.UserAgent = userAgent;
            // Each call uses a new connection and an empty cookie container, so no session state
            // carries over between uploads.
            request.KeepAlive = false;
            request.CookieContainer = new CookieContainer();
            // ContentLength is set to the exact body size before the request stream is opened. The
            // number of bytes written next must match it.
            request.ContentLength = formData.Length;

            // Send the form data to the request.
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(formData, 0, formData.Length);
                requestStream.Close();
            }
            // HttpWebRequest.GetResponse throws WebException for error status codes, so a failed
            // upload reaches the caller as an exception, not as an empty body.
            return request.GetResponse() as HttpWebResponse;
        }
        #endregion
        #region Download Certificates
        /// <summary>
        /// Downloads the root certificate into CERfilecontent and imports it. Only a false from
        /// ImportRootCertificate returns false; any exception is logged and the method still
        /// returns true.
        /// </summary>
        private bool RootCerDwn(string RootCerURL)
        {
            try
            {
                StartProgress("Please Wait...");
                System.Threading.Thread.Sleep(30);
                string url = RootCerURL;
                // Backslashes are stripped and the last '/' segment becomes RootCertName, which
                // ImportRootCertificate uses as the object's file name.
                url = url.Replace("\\", "");
                RootCertName = url.Split('/').Last();

                CERfilecontent = null;
                // CERfilecontent is the hand-off buffer to the import step. It is cleared first so
                // a failed download cannot leave an earlier certificate behind.
                CERfilecontent = DownloadFile(url);

                // The progress display is closed on both the success path and the catch path.
                bool result = ImportRootCertificate();
                CloseProgress();
                return result;
            }
            catch (System.Exception )
            {
                   // The log line uses the RootCertURL field rather than the RootCerURL argument.
                   outputstring = outputstring + "10.0 Root certificate file not found. URL :" + RootCertURL + "\r\n";
                    CloseProgress();
                   return true;
            }
        }
        
        /// <summary>
        /// Same flow as RootCerDwn for the CA certificate: the name goes to CACertName, the bytes
        /// go through CERfilecontent to ImportCaCertificate, and a throw is logged while the method
        /// still returns true.
        /// </summary>
        private bool CACerDwn(string VallabexCA)
        {
            try
            {
                StartProgress("Please Wait...");
                System.Threading.Thread.Sleep(30);
                string url = VallabexCA;
                url = url.Replace("\\", "");
                CACertName = url.Split('/').Last();

                CERfilecontent = null;
                CERfilecontent = DownloadFile(url);

                bool result = ImportCaCertificate();
                CloseProgress();
                return result;
            }
            catch (System.Exception )
            {
                    outputstring = outputstring + "10.2 Vallabex CA certificate file not found. URL :" + VallabexCAURL + "\r\n";
                    CloseProgress();
                    return true;
            }
        }
        /// <summary>
        /// Same flow for the sub-CA certificate, which goes through SubCACertName and
        /// ImportSubCaCertificate. Exceptions are logged with the URL held in VallabexSubCAURL.
        /// </summary>
        private bool SubCaCerDwn(string VallabexSubCA)
        {
            try
            {
                StartProgress("Please Wait...");
                System.Threading.Thread.Sleep(30);
                string url = VallabexSubCA;
                url = url.Replace("\\", "");
                SubCACertName = url.Split('/').Last();

                CERfilecontent = null;
                CERfilecontent = DownloadFile(url);

                bool result = ImportSubCaCertificate();
                CloseProgress();
                return result;
            }
            catch (System.Exception)
            {
                outputstring = outputstring + "10.3 Vallabex Sub CA certificate file not found. URL :" + VallabexSubCAURL + "\r\n";
                CloseProgress();
                return true;
            }
        }
        #endregion
        #region Import Certificates
        /// <summary>
        /// Creates the root certificate object on the selected slot from the bytes left in
        /// CERfilecontent. It returns true only after CreateObject succeeds, and any exception
        /// message is appended to the log.
        /// </summary>
        private bool ImportRootCertificate()
        {
            bool result = false;
            try
            {
                string filename = RootCertName;
                // A missing download is turned into an exception, so it reaches the catch below
                // and the method returns false.
                if (CERfilecontent == null)
                    throw new Exception("CER file content not found.");
                byte[] fileContent = CERfilecontent;

                // The shared buffer is taken and cleared before the import, so the same bytes
                // cannot be imported twice by a later step.
                CERfilecontent = null;
                // ImportCertificate returns attribute and class-metadata pairs built from the
                // file. No object exists on the token until CreateObject runs.
                List<Tuple<IObjectAttribute, ClassAttribute>> objectAttributes = _selectedSlot.ImportCertificate(filename, fileContent);
                if (_selectedSlot == null)
                    outputstring += "Slot not loaded.\r\n";
                if (objectAttributes == null)
                    outputstring += "Object Attributes not found.\r\n";

                List<IObjectAttribute> list = new List<IObjectAttribute>();

                // Only attributes marked CreateSetByDefault are sent. The others stay as the
                // token's defaults.
                foreach (Tuple<IObjectAttribute, ClassAttribute> item in objectAttributes)
                {
                    if (item.Item2.CreateSetByDefault)
                        list.Add(item.Item1);
                }

                // A token error here throws, which sends control to the catch and makes the method
                // return false.
                _selectedSlot.CreateObject(list);

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                outputstring = outputstring + ex.Message + ".\r\n";
            }
            return result;
        }
        /// <summary>
        /// Same import as ImportRootCertificate, using CACertName as the file name.
        /// </summary>
        private bool ImportCaCertificate()
        {
            bool result = false;
            try
            {
                string filename = CACertName;
                if (CERfilecontent == null)
                    throw new Exception("CER file content not found.");
                byte[] fileContent = CERfilecontent;

                CERfilecontent = null;

                List<Tuple<IObjectAttribute, ClassAttribute>> objectAttributes = _selectedSlot.ImportCertificate(filename, fileContent);
                if (_selectedSlot == null)
                    outputstring += "Slot not loaded.\r\n";
                if (objectAttributes == null)
                    outputstring += "Object Attributes not found.\r\n";

                List<IObjectAttribute> list = new List<IObjectAttribute>();

                foreach (Tuple<IObjectAttribute, ClassAttribute> item in objectAttributes)
                {
                    if (item.Item2.CreateSetByDefault)
                        list.Add(item.Item1);
                }

                _selectedSlot.CreateObject(list);

                result = true;
            }
            catch
            {
                // This catch writes nothing to outputstring, so a failed CA import shows only as
                // the false return value.
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Same import for the sub-CA certificate, using SubCACertName. Unlike the root and CA
        /// imports, this method does not clear CERfilecontent afterwards.
        /// </summary>
        private bool ImportSubCaCertificate()
        {
            bool result = false;
            try
            {
                string filename = SubCACertName;
                if (CERfilecontent == null)
                    throw new Exception("CER file content not found.");

                // The bytes are taken from the shared buffer and the buffer is left as it is.
                byte[] fileContent = CERfilecontent;

                List<Tuple<IObjectAttribute, ClassAttribute>> objectAttributes = _selectedSlot.ImportCertificate(filename, fileContent);
                if (_selectedSlot == null)
                    outputstring += "Slot not loaded.\r\n";
                if (objectAttributes == null)
                    outputstring += "Object Attributes not found.\r\n";

                List<IObjectAttribute> list = new List<IObjectAttribute>();

                foreach (Tuple<IObjectAttribute, ClassAttribute> item in objectAttributes)
                {
                    if (item.Item2.CreateSetByDefault)
                        list.Add(item.Item1);
                }

                _selectedSlot.CreateObject(list);

                result = true;
            }
            catch (Exception e)
            {
                result = false;
                outputstring = outputstring + e.Message + ".\r\n";
            }
            return result;
        }
        
        /// <summary>
        /// Imports the user's signing certificate from CERfilecontent through
        /// ImportSignCertificate, passing Ckaid so the certificate gets the same CKA_ID as its key
        /// pair.
        /// </summary>
        private bool ImportCertificate()
        {
            bool result = false;
            try
            {
                string filename = CertFileName;
                if(CERfilecontent==null)
                    throw new Exception("CER file content not found.");
                byte[] fileContent = CERfilecontent;

                CERfilecontent = null;

                // The CKA_ID value comes from the Ckaid field, which must be set before this call.
                List<Tuple<IObjectAttribute, ClassAttribute>> objectAttributes = _selectedSlot.ImportSignCertificate(filename, fileContent, Ckaid);
                if (_selectedSlot == null)
                    outputstring += "Slot not loaded.\r\n";
                if (objectAttributes == null)
                    outputstring += "Object Attributes not found.\r\n";
                List<IObjectAttribute> list = new List<IObjectAttribute>();

                foreach (Tuple<IObjectAttribute, ClassAttribute> item in objectAttributes)
                {
                    if (item.Item2.CreateSetByDefault)
                        list.Add(item.Item1);
                }

                _selectedSlot.CreateObject(list);

                result = true;
            }
            catch (Exception e)
            {
                result = false;
                // When the token reports CKR_DEVICE_MEMORY, DEVICE_MEMORY is set to a readable
                // "out of memory" message in addition to the raw log entry.
                if (e.Message.Contains("CKR_DEVICE_MEMORY"))
                    DEVICE_MEMORY = "Insufficient Token memory";
                
                outputstring = outputstring + e.Message + ".\r\n";
            }
            return result;
        }
        /// <summary>
        /// Same as the parameterless ImportCertificate, but it takes the certificate bytes
        /// directly, such as UserCERcontent, and does not touch CERfilecontent.
        /// </summary>
        private bool ImportCertificate(byte[] fileContent)
        {
            bool result = false;
            try
            {
                string filename = CertFileName;

                List<Tuple<IObjectAttribute, ClassAttribute>> objectAttributes = _selectedSlot.ImportSignCertificate(filename, fileContent, Ckaid);
                if (_selectedSlot == null)
                    outputstring += "Slot not loaded.\r\n";
                if (objectAttributes == null)
                    outputstring += "Object Attributes not found.\r\n";
                List<IObjectAttribute> list = new List<IObjectAttribute>();

                foreach (Tuple<IObjectAttribute, ClassAttribute> item in objectAttributes)
                {
                    if (item.Item2.CreateSetByDefault)
                        list.Add(item.Item1);
                }

                _selectedSlot.CreateObject(list);

                result = true;
            }
            catch (Exception e)
            {
                result = false;
                if (e.Message.Contains("CKR_DEVICE_MEMORY"))
                    DEVICE_MEMORY = "Insufficient Token memory";

                outputstring = outputstring + e.Message + ".\r\n";
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Loads DevicePath + PfxCertFileName and writes its RSA private key, public key and
        /// certificate to the slot in that order. The second parameter is not read, and the method
        /// returns true only after all three objects have been created.
        /// </summary>
        private bool ImportPfxCertificate(string strCertPwd, string Not_use )
        {
            bool result = false;
            System.Random r = new System.Random();
            // Random.Next excludes its upper bound, so nr always has exactly 8 digits, from
            // 10000000 to 99999998.
            int nr = r.Next(10000000, 99999999);
            string rstr = nr.ToString();
            try
            {
                string filename = PfxCertFileName;
                // The whole file is copied into memory and stored in CERfilecontent, which is then
                // used as the PFX bytes.
                FileStream fs = new FileStream(DevicePath + PfxCertFileName, FileMode.Open, FileAccess.Read);
                MemoryStream ms = new MemoryStream();
                fs.CopyTo(ms);
                fs.Close();
                CERfilecontent = ms.ToArray();

                if (CERfilecontent == null)
                    throw new Exception("CER file content not found.");


                byte[] cerPfx = CERfilecontent;

                X509Certificate2 x509cert = null;

                try
                {
                    // The PFX is opened as Exportable so that ToXmlString(true) below can read the
                    // private key parameters. A wrong password or a bad file logs "11." and
                    // returns false.
                    x509cert = new X509Certificate2(cerPfx, strCertPwd, X509KeyStorageFlags.Exportable);

                }
                catch (Exception exception)
                {
                    outputstring += "11. Failed to parse the pfx certificate file! Message:";
                    outputstring = outputstring + exception.Message + ".\r\n";
                    return result;
                }


                string ckaidSuffix;
                // The last character of the ID depends on whether the private key reports a
                // KeyExchangeAlgorithm: "1" if it does, "2" if it does not.
                if (x509cert.PrivateKey.KeyExchangeAlgorithm != null)
                    ckaidSuffix = "1";
                else
                    ckaidSuffix = "2";

                string id = rstr + ckaidSuffix;

                byte[] ckaId;


                // The ID is 9 ASCII characters followed by one zero byte. For example, nr 12345678
                // with suffix "1" gives the bytes of "123456781" followed by 0, 10 bytes in total.
                ckaId = new byte[id.Length + 1];
                Array.Clear(ckaId, 0, ckaId.Length);

                Array.Copy(Encoding.ASCII.GetBytes(id), ckaId, id.Length);

                // Exports the RSA parameters as XML, then reads each element by its path and
                // decodes it from Base64 into the raw big-endian bytes that the PKCS#11 attributes
                // need.
                string strPrv = x509cert.PrivateKey.ToXmlString(true);

                byte[] m_modulus = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/Modulus"));
                byte[] m_exponent = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/Exponent"));
                byte[] m_d = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/D"));
                byte[] m_p = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/P"));
                byte[] m_q = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/Q"));
                byte[] m_dp = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/DP"));
                byte[] m_dq = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/DQ"));
                byte[] m_qinv = Convert.FromBase64String(XmlGetValue(strPrv, "/RSAKeyValue/InverseQ"));

                byte[] certPack = x509cert.GetRawCertData();

                // The attribute factory and the default attribute sets come from the shared
                // Pkcs11Admin instance configuration.
                IObjectAttributeFactory of = Net.Pkcs11Admin.Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;

                // Starts from the configured default private-key attributes for RSA. Each type
                // matched below has its value replaced in place, while unmatched types keep their
                // configured values and classification.
                List<Tuple<IObjectAttribute, ClassAttribute>> list = (StringUtils.GetCreateDefaultAttributes(Net.Pkcs11Admin.Pkcs11Admin.Instance.Config.PrivateKeyAttributes, (ulong)CKK.CKK_RSA));

                // The ClassAttribute of each entry is kept, so the filter after the loop still
                // decides which attributes are sent.
                for (int n = 0; n < list.Count; n++)
                {
                    IObjectAttribute IObj = list[n].Item1;
                    ClassAttribute classAtr = list[n].Item2;

                    if (IObj.Type == (ulong)CKA.CKA_CLASS)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PRIVATE_KEY), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_TOKEN)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_TOKEN, true), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_PRIVATE)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_PRIVATE, true), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_MODIFIABLE)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_MODIFIABLE, true), classAtr);
                    }
                    //Private label
                    else if (IObj.Type == (ulong)CKA.CKA_LABEL)
                    {
                        // Every private key imported this way gets the fixed label "ImportPrikey",
                        // so the label does not tell such keys apart; the CKA_ID does.
                        byte[] privateLabelBytes = Encoding.ASCII.GetBytes("ImportPrikey");
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_LABEL, privateLabelBytes), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_ID)
                    {
                        // The private key, public key and certificate all receive this same ckaId,
                        // which is what links the three objects on the token.
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_ID, ckaId), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_KEY_TYPE)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_SIGN)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_SIGN, true), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_DECRYPT)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_DECRYPT, true), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_MODULUS)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_MODULUS, m_modulus), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_PUBLIC_EXPONENT, m_exponent), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_PRIVATE_EXPONENT)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_PRIVATE_EXPONENT, m_d), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_PRIME_1)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_PRIME_1, m_p), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_PRIME_2)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_PRIME_2, m_q), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_EXPONENT_1)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_EXPONENT_1, m_dp), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_EXPONENT_2)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_EXPONENT_2, m_dq), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_COEFFICIENT)
                    {
                        list[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_COEFFICIENT, m_qinv), classAtr);
                    }
                }

                // The key objects are filtered by GenerateSetByDefault, while the certificate
                // below is filtered by CreateSetByDefault. An attribute set above but not marked
                // this way is not sent.
                List<IObjectAttribute> list3 = new List<IObjectAttribute>();
                foreach (Tuple<IObjectAttribute, ClassAttribute> item in list)
                {
                    if (item.Item2.GenerateSetByDefault)
                        list3.Add(item.Item1);
                }
                // If the private key cannot be created, the exception skips the public key and
                // certificate steps, and the log stops before "12.1".
                _selectedSlot.CreateObject(list3);

                outputstring += "12.1 Import Primery Key.\r\n";


                // The same replace-in-place pass for the public key, using only the public parts:
                // modulus and public exponent, plus verify and encrypt usage flags.
                List<Tuple<IObjectAttribute, ClassAttribute>> list2 = (StringUtils.GetCreateDefaultAttributes(Net.Pkcs11Admin.Pkcs11Admin.Instance.Config.PublicKeyAttributes, (ulong)CKK.CKK_RSA));

                for (int n = 0; n < list2.Count; n++)
                {
                    IObjectAttribute IObj = list2[n].Item1;
                    ClassAttribute classAtr = list2[n].Item2;

                    if (IObj.Type == (ulong)CKA.CKA_CLASS)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PUBLIC_KEY), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_TOKEN)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_TOKEN, true), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_PRIVATE)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_PRIVATE, true), classAtr);
                    }
                    //Public label
                    else if (IObj.Type == (ulong)CKA.CKA_LABEL)
                    {
                        byte[] publicLabelBytes = Encoding.ASCII.GetBytes("importPubKey");
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_LABEL, publicLabelBytes), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_ID)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_ID, ckaId), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_KEY_TYPE)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAtr);
                    }
                    //Modulus
                    else if (IObj.Type == (ulong)CKA.CKA_MODULUS)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_MODULUS, m_modulus), classAtr);
                    }
                    //Public Exponent
                    else if (IObj.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_PUBLIC_EXPONENT, m_exponent), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_VERIFY)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_VERIFY, true), classAtr);
                    }
                    else if (IObj.Type == (ulong)CKA.CKA_ENCRYPT)
                    {
                        list2[n] = new Tuple<IObjectAttribute, ClassAttribute>(of.Create(CKA.CKA_ENCRYPT, true), classAtr);
                    }

                }
                List<IObjectAttribute> list4 = new List<IObjectAttribute>();
                foreach (Tuple<IObjectAttribute, ClassAttribute> item in list2)
                {
                    if (item.Item2.GenerateSetByDefault)
                        list4.Add(item.Item1);
                }
                _selectedSlot.CreateObject(list4);

                outputstring += "12.2 Import Public Key.\r\n";

                // The certificate is created from its DER bytes (GetRawCertData) rather than the
                // PFX, and it is given the ckaId that the two keys already carry.
                List<Tuple<IObjectAttribute, ClassAttribute>> objectAttributes = _selectedSlot.ImportPfxCER(filename, certPack, ckaId);

                if (_selectedSlot == null)
                    outputstring += "Slot not loaded.\r\n";
                if (objectAttributes == null)
                    outputstring += "Object Attributes not found.\r\n";
                List<IObjectAttribute> list5 = new List<IObjectAttribute>();

                // A null objectAttributes list is logged above, but enumerating it then throws,
                // and the catch turns that into a false result.
                foreach (Tuple<IObjectAttribute, ClassAttribute> item in objectAttributes)
                {
                    if (item.Item2.CreateSetByDefault)
                        list5.Add(item.Item1);
                }

                // Only after this third CreateObject succeeds does the method set result to true
                // and log "12.3".
                _selectedSlot.CreateObject(list5);

                result = true;
                outputstring += "12.3 Import encryption certificate.\r\n";
            }
            catch (Exception e)
            {
                // The log shows which numbered step was reached, so a failure after "12.1" or
                // "12.2" leaves the keys already created on the token.
                result = false;
                outputstring = outputstring + e.Message + ".\r\n";
            }
            return result;
        }
    }
}
