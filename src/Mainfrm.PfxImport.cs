/*
 * Imports a password-protected PFX/PKCS#12 file onto the selected PKCS#11 token as three objects,
 * in order: an RSA private key, its public key and the certificate. Two overloads do this: one
 * reads the file from DevicePath, and the other takes the file bytes from its caller and also sets
 * the Keylable, Ckaid_Ren and Ckaid fields. Each overload decodes the RSA key parts from the
 * exportable private key and fills them into attribute templates from Pkcs11Admin configuration.
 * It then creates the objects through _selectedSlot. All three objects share one CKA_ID byte
 * array, which ties the keys to the certificate. Progress and error text is appended to the
 * outputstring field, and the bool result reports success.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace IxbeVik
{
    public partial class Mainfrm : Form
    {
        #region //All import pfx certificate code for Pfx  

        /// <summary>
        /// Copy certificates from HD to USB key
        /// </summary>
        /// <param name="strCertPwd">PFX Certificate File Password</param>
        /// <returns>True if success</returns>
        private bool ImportPfxCertificate(string strCertPwd)
        {
            // Only becomes true after the certificate object is created, so any earlier return or
            // exception yields false.
            bool isSuccess = false;
            Random random = new Random();
            // Random.Next excludes its upper bound, so r is 10000000..99999998 and always has
            // eight digits. It forms the first part of the CKA_ID text.
            int r = random.Next(10000000, 99999999);
            string randomDigits = r.ToString();

            try
            {
                // Copied so the bare file name can be handed to ImportPfxCER, which builds the
                // certificate attributes.
                string strPfxCertFileName = PfxCertFileName;

                // The path is built by plain string concatenation, so DevicePath must already end
                // with a directory separator. A missing file throws here and is reported by the
                // outer catch.
                FileStream fileStream = new FileStream(DevicePath + PfxCertFileName, FileMode.Open, FileAccess.Read);
                MemoryStream memoryStream = new MemoryStream();
                fileStream.CopyTo(memoryStream);
                fileStream.Close();
                // The whole PFX is buffered into the CERfilecontent field and then parsed from
                // memory.
                this.CERfilecontent = memoryStream.ToArray();
                if (this.CERfilecontent == null)
                    throw new Exception("CER file content not found.");

                byte[] bp_P12Certificate = this.CERfilecontent;
                X509Certificate2 x509_P12Certificate = null;
                try
                {
                    // Exportable is required because ToXmlString(true) below must export the
                    // private parameters. Without it the export throws. A wrong password or a
                    // corrupt file throws here instead.
                    x509_P12Certificate = new X509Certificate2(bp_P12Certificate, strCertPwd, X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    // A parse failure returns false before anything is written to the token. The
                    // message text is appended after the fixed prefix.
                    this.outputstring += "Failed to parse the pfx certificate file! Message:";
                    this.outputstring += ex.Message + ".\r\n";
                    return isSuccess;
                }

                // The suffix is "1" when the private key reports a key-exchange algorithm and "2"
                // when that property is null. A PFX with no private key makes PrivateKey null, and
                // the outer catch reports the resulting exception.
                string ckaidSuffix = x509_P12Certificate.PrivateKey.KeyExchangeAlgorithm != null ? "1" : "2";

                string ckaidText = randomDigits + ckaidSuffix;

                // The array is one byte longer than the text, and that last byte stays zero.
                // Example: r = 12345678 with suffix "1" gives "123456781", which is nine ASCII
                // bytes followed by a 0, ten bytes in total.
                byte[] CkaidValue = new Byte[ckaidText.Length + 1];
                Array.Clear(CkaidValue, 0, CkaidValue.Length);
                Array.Copy(Encoding.ASCII.GetBytes(ckaidText), 0, CkaidValue, 0, ckaidText.Length);

                //source: http://support.microsoft.com/kb/228604
                string key = x509_P12Certificate.PrivateKey.ToXmlString(true);
                // Each RSA component is read from the exported XML and base64-decoded into
                // big-endian bytes. Modulus, Exponent, D, P, Q, DP, DQ and InverseQ map to
                // CKA_MODULUS, CKA_PUBLIC_EXPONENT, CKA_PRIVATE_EXPONENT, CKA_PRIME_1,
                // CKA_PRIME_2, CKA_EXPONENT_1, CKA_EXPONENT_2 and CKA_COEFFICIENT.
                byte[] ora_Modulus = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/Modulus"));
                byte[] ora_Exponent = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/Exponent"));
                byte[] ora_D = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/D"));
                byte[] ora_P = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/P"));
                byte[] ora_Q = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/Q"));
                byte[] ora_DP = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/DP"));
                byte[] ora_DQ = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/DQ"));
                byte[] ora_PQ = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/InverseQ"));
                // DER encoding of the certificate alone, passed to ImportPfxCER as the certificate
                // value.
                byte[] rawCert = x509_P12Certificate.GetRawCertData();

                IObjectAttributeFactory objFactory = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;

                // Each tuple pairs a configured attribute with its ClassAttribute settings for RSA
                // private keys. The loop below only overwrites values; it never adds or removes
                // entries.
                var privateKeyTemplate = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PrivateKeyAttributes, (ulong)CKK.CKK_RSA);

                // Attributes matched by type get import-specific values. Any type not handled
                // keeps the value from configuration, and a type missing from the configuration is
                // never added.
                for (int i = 0; i < privateKeyTemplate.Count; i++)
                {
                    IObjectAttribute objAtrType = privateKeyTemplate[i].Item1;
                    ClassAttribute classAttribute = privateKeyTemplate[i].Item2;

                    if (objAtrType.Type == (ulong)CKA.CKA_CLASS)
                    {
                        // Forces the object class to private key whatever the configured default
                        // is.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PRIVATE_KEY), classAttribute);
                    }

                    else if (objAtrType.Type == (ulong)CKA.CKA_TOKEN)
                    {
                        // CKA_TOKEN true makes the key a persistent token object rather than a
                        // session object.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_TOKEN, true), classAttribute);
                    }

                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIVATE)
                    {
                        // CKA_PRIVATE true means the key can only be accessed after user login.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIVATE, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_MODIFIABLE)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_MODIFIABLE, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_LABEL)
                    {
                        // Fixed label used by this overload; the other overload derives the label
                        // from the user name.
                        byte[] P12Label = Encoding.ASCII.GetBytes("ImportPrikey");
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_LABEL, P12Label), classAttribute);

                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_ID)
                    {
                        // Same CkaidValue as the public key and certificate, so the three objects
                        // share one ID.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_ID, CkaidValue), classAttribute);

                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_KEY_TYPE)
                    {
                        // Key type stays RSA to match the RSA components extracted above.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_SIGN)
                    {
                        // Allows the key to sign and, with the next branch, to decrypt.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_SIGN, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_DECRYPT)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_DECRYPT, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_MODULUS)
                    {
                        // From here on, each branch fills one RSA component decoded from the XML.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_MODULUS, ora_Modulus), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PUBLIC_EXPONENT, ora_Exponent), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIVATE_EXPONENT)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIVATE_EXPONENT, ora_D), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIME_1)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIME_1, ora_P), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIME_2)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIME_2, ora_Q), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_EXPONENT_1)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_EXPONENT_1, ora_DP), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_EXPONENT_2)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_EXPONENT_2, ora_DQ), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_COEFFICIENT)
                    {
                        // CKA_COEFFICIENT receives InverseQ, which is the CRT coefficient q⁻¹ mod
                        // p.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_COEFFICIENT, ora_PQ), classAttribute);
                    }
                }

                var privateKeyAttributes = new List<IObjectAttribute>();

                foreach (var attribute in privateKeyTemplate)
                {
                    // Only attributes flagged GeneratePfxSetByDefault are sent, so clearing that
                    // flag in configuration drops the attribute even if a value was set above.
                    if (attribute.Item2.GeneratePfxSetByDefault)
                        privateKeyAttributes.Add(attribute.Item1);
                }

                // Creates the private key on the token. A token rejection throws and skips the
                // public key and certificate steps.
                _selectedSlot.CreateObject(privateKeyAttributes);

                this.outputstring += "08.  Import Primery Key.\r\n"; 

                //Create public Template here CKA_MODULUS    // CKA_PUBLIC_EXPONENT

                var publicKeyTemplate = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PublicKeyAttributes, (ulong)CKK.CKK_RSA);
                // Same pattern as the private key, using the public key configuration.
                // CKA_MODIFIABLE and the private components are not overridden here.
                for (int i = 0; i < publicKeyTemplate.Count; i++)
                {
                    IObjectAttribute objAtrType = publicKeyTemplate[i].Item1;
                    ClassAttribute classAttribute = publicKeyTemplate[i].Item2;

                    if (objAtrType.Type == (ulong)CKA.CKA_CLASS)
                    {
                        // Forces the class to public key.
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PUBLIC_KEY), classAttribute);
                    }

                    else if (objAtrType.Type == (ulong)CKA.CKA_TOKEN)
                    {
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_TOKEN, true), classAttribute);
                    }

                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIVATE)
                    {
                        // This overload marks the public key private; the other overload sets
                        // false.
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIVATE, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_LABEL)
                    {
                        // Label differs from the private key's label, so only CKA_ID links the
                        // pair.
                        byte[] KeyLabel = Encoding.ASCII.GetBytes("importPubKey");
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_LABEL, KeyLabel), classAttribute);

                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_ID)
                    {
                        // Same ID bytes as the private key.
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_ID, CkaidValue), classAttribute);

                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_KEY_TYPE)
                    {
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_VERIFY)
                    {
                        // Verify and encrypt are the public counterparts of sign and decrypt.
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_VERIFY, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_ENCRYPT)
                    {
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_ENCRYPT, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_MODULUS)
                    {
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_MODULUS, ora_Modulus), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                    {
                        publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PUBLIC_EXPONENT, ora_Exponent), classAttribute);
                    }
                }

                var publicKeyAttributes = new List<IObjectAttribute>();

                foreach (var attribute in publicKeyTemplate)
                {
                    if (attribute.Item2.GeneratePfxSetByDefault)
                        publicKeyAttributes.Add(attribute.Item1);
                }

                // Created after the private key. If this throws, the private key already created
                // stays on the token.
                _selectedSlot.CreateObject(publicKeyAttributes);

                this.outputstring += "09.  Import Public Key.\r\n"; 

                List<Tuple<IObjectAttribute, ClassAttribute>> certificateAttributes;

                // Builds certificate attributes from the file name, DER bytes and shared ID,
                // returning tuples in the same form as the key templates.
                certificateAttributes = _selectedSlot.ImportPfxCER(strPfxCertFileName, rawCert, CkaidValue);

                if (_selectedSlot == null)
                    this.outputstring += "Slot not loaded.\r\n";

                if (certificateAttributes == null)
                    this.outputstring += "Object Attributes not found.\r\n";

                var attributes = new List<IObjectAttribute>();

                // The certificate filter uses CreateSetByDefault, not the GeneratePfxSetByDefault
                // flag used for the keys.
                foreach (var attribute in certificateAttributes)
                {
                    if (attribute.Item2.CreateSetByDefault)
                        attributes.Add(attribute.Item1);
                }

                // Third and last object. Success is flagged only after this call returns.
                _selectedSlot.CreateObject(attributes);

                isSuccess = true;

                // Appended only on the success path.
                this.outputstring += "09.  Import encryption certificate .\r\n"; 
            }
            catch (Exception ex)
            {
                // Any exception after parsing lands here. Its message is appended and the method
                // returns false, while objects created before the failure remain on the token.
                isSuccess = false;
                this.outputstring += ex.Message + ".\r\n";
            }

            return isSuccess;
        }


        /// <summary>
        /// Copy certificates from HD to USB key
        /// </summary>
        /// <param name="strCertPwd">PFX Certificate File Password</param>
        /// <returns>True if success</returns>
        private bool ImportPfxCertificate(string strCertPwd, byte[] fileContent)
        {
            // Same import as the other overload, but the PFX bytes come from the caller. This
            // version also sets Keylable, Ckaid_Ren and Ckaid, and labels both keys with Keylable.
            bool isSuccess = false;
            Random random = new Random();
            // The user name is cut to at most ten characters before spaces are removed. The label
            // is therefore at most ten characters plus a one- or two-digit number.
            string UserName_str = UserName.Length > 10 ? UserName.Substring(0, 10) : UserName;
            // Next(1, 99) yields 1..98. Example: "Token User Name" becomes "Token User", then
            // "TokenUser", then "TokenUser7" if 7 is drawn.
            this.Keylable = UserName_str.Replace(" ","") + random.Next(1, 99).ToString();
            // UTC tick count is used as the numeric part of the ID instead of the random digits of
            // the other overload.
            long dt = DateTime.UtcNow.Ticks;
            this.Ckaid_Ren = dt;
            // Ckaid holds the UTF-8 digits of the ticks only, without the suffix or the trailing
            // zero byte that CkaidValue carries.
            this.Ckaid = Encoding.UTF8.GetBytes(Ckaid_Ren.ToString());
            try
            {
                // Passed to ImportPfxCER as in the other overload.
                string strPfxCertFileName = PfxCertFileName;

                X509Certificate2 x509_P12Certificate = null;

                try
                {
                    // Parsed straight from the caller's bytes; Exportable is needed for the
                    // private-parameter export below.
                    x509_P12Certificate = new X509Certificate2(fileContent, strCertPwd, X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    // Parse failure returns false with nothing written to the token and with the
                    // label and ID fields already set.
                    this.outputstring += "Failed to parse the pfx certificate file! Message:";
                    this.outputstring += ex.Message + ".\r\n";
                    return isSuccess;
                }

                // "1" when the private key reports a key-exchange algorithm, "2" when that
                // property is null.
                string ckaidSuffix = x509_P12Certificate.PrivateKey.KeyExchangeAlgorithm != null ? "1" : "2";

                // Example: if the ticks were 1234567890 and the suffix "2", the text is
                // "12345678902", eleven characters.
                string ckaidText = this.Ckaid_Ren.ToString() + ckaidSuffix;

                // One extra zeroed byte, so the example above becomes eleven ASCII digits plus a
                // 0, twelve bytes in total.
                byte[] CkaidValue = new Byte[ckaidText.Length + 1];
                Array.Clear(CkaidValue, 0, CkaidValue.Length);
                Array.Copy(Encoding.ASCII.GetBytes(ckaidText), 0, CkaidValue, 0, ckaidText.Length);

                //source: http://support.microsoft.com/kb/228604
                string key = x509_P12Certificate.PrivateKey.ToXmlString(true);
                // Same XML-to-bytes decoding of the RSA components as the other overload.
                byte[] ora_Modulus = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/Modulus"));
                byte[] ora_Exponent = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/Exponent"));
                byte[] ora_D = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/D"));
                byte[] ora_P = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/P"));
                byte[] ora_Q = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/Q"));
                byte[] ora_DP = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/DP"));
                byte[] ora_DQ = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/DQ"));
                byte[] ora_PQ = Convert.FromBase64String(XmlGetValue(key, "/RSAKeyValue/InverseQ"));
                // Certificate DER, used only in the certificate step.
                byte[] rawCert = x509_P12Certificate.GetRawCertData();

                IObjectAttributeFactory objFactory = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;

                // Private key template from configuration; values are overwritten by type below.
                var privateKeyTemplate = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PrivateKeyAttributes, (ulong)CKK.CKK_RSA);

                for (int i = 0; i < privateKeyTemplate.Count; i++)
                {
                    IObjectAttribute objAtrType = privateKeyTemplate[i].Item1;
                    ClassAttribute classAttribute = privateKeyTemplate[i].Item2;

                    if (objAtrType.Type == (ulong)CKA.CKA_CLASS)
                    {
                        // Class forced to private key.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PRIVATE_KEY), classAttribute);
                    }

                    else if (objAtrType.Type == (ulong)CKA.CKA_TOKEN)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_TOKEN, true), classAttribute);
                    }

                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIVATE)
                    {
                        // Private key requires login to use.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIVATE, true), classAttribute);
                    } 
                    else if (objAtrType.Type == (ulong)CKA.CKA_MODIFIABLE)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_MODIFIABLE, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_LABEL)
                    {
                        // Keylable is computed before the try, so both keys get the same label.
                        byte[] KeyLabel = Encoding.ASCII.GetBytes(this.Keylable);
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_LABEL, KeyLabel), classAttribute);

                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_ID)
                    {        
                        // Shared ID linking private key, public key and certificate.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_ID, CkaidValue), classAttribute);

                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_KEY_TYPE)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_SIGN)
                    {
                        // Signing and decryption enabled.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_SIGN, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_DECRYPT)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_DECRYPT, true), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_MODULUS)
                    {
                        // RSA components from the decoded XML, one branch each.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_MODULUS, ora_Modulus), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PUBLIC_EXPONENT, ora_Exponent), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIVATE_EXPONENT)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIVATE_EXPONENT, ora_D), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIME_1)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIME_1, ora_P), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_PRIME_2)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIME_2, ora_Q), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_EXPONENT_1)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_EXPONENT_1, ora_DP), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_EXPONENT_2)
                    {
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_EXPONENT_2, ora_DQ), classAttribute);
                    }
                    else if (objAtrType.Type == (ulong)CKA.CKA_COEFFICIENT)
                    {
                        // CRT coefficient from InverseQ.
                        privateKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_COEFFICIENT, ora_PQ), classAttribute);
                    }
                }

                var privateKeyAttributes = new List<IObjectAttribute>();

                foreach (var attribute in privateKeyTemplate)
                {
                    // Only attributes flagged GeneratePfxSetByDefault reach the token.
                    if (attribute.Item2.GeneratePfxSetByDefault)
                        privateKeyAttributes.Add(attribute.Item1);
                }

                // Private key created first. A failure here goes to the outer catch.
                _selectedSlot.CreateObject(privateKeyAttributes);

                this.outputstring += "08.0  Import Private Key.\r\n"; 

                //Create public Template here CKA_MODULUS    // CKA_PUBLIC_EXPONENT

                try
                {
                    // The public key step has its own catch. A failure there returns false with
                    // its own message, while the private key already created stays on the token.
                    var publicKeyTemplate = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PublicKeyAttributes, (ulong)CKK.CKK_RSA);
                    for (int i = 0; i < publicKeyTemplate.Count; i++)
                    {
                        IObjectAttribute objAtrType = publicKeyTemplate[i].Item1;
                        ClassAttribute classAttribute = publicKeyTemplate[i].Item2;

                        if (objAtrType.Type == (ulong)CKA.CKA_CLASS)
                        {
                            // Class forced to public key.
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PUBLIC_KEY), classAttribute);
                        }

                        else if (objAtrType.Type == (ulong)CKA.CKA_TOKEN)
                        {
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_TOKEN, true), classAttribute);
                        }

                        else if (objAtrType.Type == (ulong)CKA.CKA_PRIVATE)
                        {
                            // Unlike the other overload, the public key is not private and can be
                            // read without login.
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PRIVATE, false), classAttribute);
                        }
                        else if (objAtrType.Type == (ulong)CKA.CKA_LABEL)
                        {
                            // Same label as the private key in this overload.
                            byte[] KeyLabel = Encoding.ASCII.GetBytes(this.Keylable);
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_LABEL, KeyLabel), classAttribute);

                        }
                        else if (objAtrType.Type == (ulong)CKA.CKA_ID)
                        {
                            // Same ID as the private key and certificate.
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_ID, CkaidValue), classAttribute);

                        }
                        else if (objAtrType.Type == (ulong)CKA.CKA_KEY_TYPE)
                        {
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAttribute);
                        }
                        else if (objAtrType.Type == (ulong)CKA.CKA_VERIFY)
                        {
                            // Verify and encrypt enabled for the public key.
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_VERIFY, true), classAttribute);
                        }
                        else if (objAtrType.Type == (ulong)CKA.CKA_ENCRYPT)
                        {
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_ENCRYPT, true), classAttribute);
                        }
                        else if (objAtrType.Type == (ulong)CKA.CKA_MODULUS)
                        {
                            // Public key gets only the modulus and public exponent.
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_MODULUS, ora_Modulus), classAttribute);
                        }
                        else if (objAtrType.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                        {
                            publicKeyTemplate[i] = new Tuple<IObjectAttribute, ClassAttribute>(objFactory.Create(CKA.CKA_PUBLIC_EXPONENT, ora_Exponent), classAttribute);
                        }
                    }

                    var publicKeyAttributes = new List<IObjectAttribute>();

                    foreach (var attribute in publicKeyTemplate)
                    {
                        // Same GeneratePfxSetByDefault filter as the private key.
                        if (attribute.Item2.GeneratePfxSetByDefault)
                            publicKeyAttributes.Add(attribute.Item1);
                    }

                    // Public key created second.
                    _selectedSlot.CreateObject(publicKeyAttributes);

                    this.outputstring += "09.0  Import Public Key.\r\n"; 
                }
                catch
                {
                    // The exception detail is discarded; only the fixed message is appended.
                    isSuccess = false;

                    this.outputstring += "09.0  Public Key function issue Try again -- .\r\n"; 
                    return isSuccess;
                }

                List<Tuple<IObjectAttribute, ClassAttribute>> certificateAttributes;
                // Certificate attributes built with the same shared ID.
                certificateAttributes = _selectedSlot.ImportPfxCER(strPfxCertFileName, rawCert, CkaidValue);
                if (_selectedSlot == null)
                    this.outputstring += "Slot not loaded.\r\n";

                if (certificateAttributes == null)
                    this.outputstring += "Object Attributes not found.\r\n";

                var attributes = new List<IObjectAttribute>();

                // Certificate attributes are filtered by CreateSetByDefault.
                foreach (var attribute in certificateAttributes)
                {
                    if (attribute.Item2.CreateSetByDefault)
                        attributes.Add(attribute.Item1);
                }
               
                // Certificate created last; an exception here goes to the outer catch.
                _selectedSlot.CreateObject(attributes);

                // This is set after the public key and the certificate are created.
                isSuccess = true;

                // Progress line appended only when all three objects were created.
                this.outputstring += "10.0  Import encryption certificate .\r\n"; 
            }


            catch (Exception ex)
            {
                // Exceptions outside the public key step end up here, and the result is false.
                isSuccess = false;
                this.outputstring += ex.Message + ".\r\n";
            }

            return isSuccess;
        }

        #endregion
   
    }
}
