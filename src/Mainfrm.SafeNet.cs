/*
 * Imports an RSA key pair and its certificate from PFX data into the selected PKCS#11 slot, and
 * finds a newly generated key pair by comparing the slot's keys with earlier snapshots.
 * ImportPfxCertificateSafeNet parses the PFX and reads the RSA components from the key's XML form.
 * It fills the configured private and public key templates with them and creates the private key,
 * then the public key, then the certificate, all carrying one CKA_ID. Progress and errors are
 * appended to outputstring; the bool result tells the caller whether every step completed.
 * GetCkaidForEncrymtoken compares _selectedSlot.Keys with privateKeysBefore and publicKeysBefore,
 * so those lists must be filled before keys are generated, and on a match it replaces Ckaid.
 */
#region Using directives

using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

#endregion

namespace IxbeVik
{
    public partial class Mainfrm : Form
    {
        #region "Safenet HSM"

        #region "Import Pfx File Of Certificates (inc. Key pair)"

        /// <summary>
        /// Imports the key pair and certificate of PFX data into the selected slot
        /// </summary>
        /// <param name="strCertPwd">PFX file password</param>
        /// <param name="fileContent">PFX file content</param>
        private bool ImportPfxCertificateSafeNet(string strCertPwd, byte[] fileContent)
        {
            // chk stays false unless the certificate object is created; every early return hands
            // back this false value.
            bool chk = false;
            Random rnd = new Random();
            // UserName must not be null, since Length would throw and this line sits outside the
            // try. Names of 10 characters or fewer are used whole.
            var userNameSmall = UserName.Length > 10 ? UserName.Substring(0, 10): UserName;
            // Keylable is the trimmed name with spaces removed plus a number from 1 to 98, since
            // Next excludes its upper bound. For example "Alpha Beta Gamma" becomes "Alpha Beta",
            // then "AlphaBeta" plus a number such as 57, giving "AlphaBeta57".
            Keylable = userNameSmall.Replace(" ","") + rnd.Next(1, 99);
            // Ckaid_Ren keeps the UTC tick count at the start of the import, and Ckaid holds its
            // decimal digits as UTF-8 bytes, one byte per digit.
            Ckaid_Ren = DateTime.UtcNow.Ticks;
            Ckaid = Encoding.UTF8.GetBytes(Convert.ToString(Ckaid_Ren));
            try
            {

                // The file name is only passed on to ImportPfxCERSafeNet when the certificate
                // template is built.
                string pfxFileName = PfxCertFileName;
                X509Certificate2 pfxCertificate = null;

                try
                {
                    // Parse PFX file
                    pfxCertificate = new X509Certificate2(fileContent, strCertPwd, X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    // On a parse failure the reason is appended to the log and nothing is imported.
                    outputstring += "Failed to parse the pfx certificate file! Message:";
                    outputstring += ex.Message + ".\r\n";
                    return chk;
                }

                // Extract RSA key parameters

                var ckaidSuffix = pfxCertificate.PrivateKey.KeyExchangeAlgorithm != null ? "1" : "2";
                // keyid is the tick digits held in Ckaid followed by "1" or "2", so each import
                // gets its own id.
                string keyid = Encoding.ASCII.GetString(Ckaid) + ckaidSuffix;
                // ckaidValue is one byte longer than keyid, so the ASCII id ends in a zero byte. For
                // 18 tick digits and the suffix that is 20 bytes, and this exact byte sequence is
                // the CKA_ID shared by the private key, public key and certificate.
                byte[] ckaidValue = new byte[keyid.Length + 1];
                // A new byte array already starts zeroed, and the copy below writes only
                // keyid.Length bytes, so the last byte is always 0.
                Array.Clear(ckaidValue, 0, ckaidValue.Length);
                // copy data
                Array.Copy(Encoding.ASCII.GetBytes(keyid), ckaidValue, keyid.Length);



                // ToXmlString(true) includes the private parameters, which needs the Exportable
                // flag given when the PFX was parsed. Each element below holds a base64 big-endian
                // integer, and decoding it gives bytes in the big-endian order PKCS#11 uses for
                // big integers.
                string xmlDdata = pfxCertificate.PrivateKey.ToXmlString(true);
                byte[] modulus = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/Modulus"));
                byte[] publicExponent = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/Exponent"));
                byte[] privateExponent = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/D"));
                byte[] prime1 = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/P"));
                byte[] prime2 = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/Q"));
                byte[] exponent1 = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/DP"));
                byte[] exponent2 = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/DQ"));
                byte[] coefficient = Convert.FromBase64String(XmlGetValue(xmlDdata, "/RSAKeyValue/InverseQ"));

                // Extract raw certificate data 
                byte[] rawCertData = pfxCertificate.GetRawCertData();

                // Initialize factory for creating PKCS#11 objects
                IObjectAttributeFactory factory = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;
                // The template comes from the configured PrivateKeyAttributes. Each entry pairs an
                // attribute with its ClassAttribute settings, which decide later whether the
                // attribute is sent.
                List<Tuple<IObjectAttribute, ClassAttribute>> privateKeyObjectAttributes = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PrivateKeyAttributes);

                // The loop swaps only the values of the attribute types it knows and keeps each
                // entry's position and ClassAttribute. Types not matched keep the values given by
                // the configuration.
                for(int i=0; i < privateKeyObjectAttributes.Count; i++)
                {
                    IObjectAttribute objAttr = privateKeyObjectAttributes[i].Item1;
                    ClassAttribute classAttr = privateKeyObjectAttributes[i].Item2;

                    if (objAttr.Type == (ulong)CKA.CKA_CLASS)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PRIVATE_KEY), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_TOKEN)
                    {
                        // CKA_TOKEN true makes the key a persistent token object instead of a
                        // session object that vanishes when the session closes.
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_TOKEN, true), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_PRIVATE)
                    {
                        // CKA_PRIVATE true means the key can be seen only after a user login.
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_PRIVATE, true), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_LABEL)
                    {
                        // The same Keylable bytes label the public key, so both halves of the pair
                        // show one label.
                        byte[] arrayPrLabel = Encoding.ASCII.GetBytes(Keylable);
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_LABEL, arrayPrLabel), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_ID)//identifier
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_ID, ckaidValue), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_KEY_TYPE)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_SENSITIVE)
                    {
                        // CKA_SENSITIVE true stops the token from returning the private key's
                        // secret values in plaintext.
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_SENSITIVE, true), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_SIGN)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_SIGN, true), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_MODULUS)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_MODULUS, modulus), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_PUBLIC_EXPONENT, publicExponent), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_PRIVATE_EXPONENT)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_PRIVATE_EXPONENT, privateExponent), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_PRIME_1)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_PRIME_1, prime1), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_PRIME_2)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_PRIME_2, prime2), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_EXPONENT_1)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_EXPONENT_1, exponent1), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_EXPONENT_2)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_EXPONENT_2, exponent2), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_COEFFICIENT)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_COEFFICIENT, coefficient), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_DECRYPT)
                    {
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_DECRYPT, true), classAttr);
                    }
                    else if (objAttr.Type == (ulong)CKA.CKA_EXTRACTABLE)
                    {
                        // CKA_EXTRACTABLE true still allows the key to leave the token in wrapped
                        // form.
                        privateKeyObjectAttributes[i] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_EXTRACTABLE, true), classAttr);
                    }
                }

                // Only entries whose GeneratePfxSetByDefault flag is set are sent. A value filled
                // in above but not flagged never reaches the token.
                List<IObjectAttribute> objinit = new List<IObjectAttribute>();


                foreach (Tuple<IObjectAttribute, ClassAttribute> attr in privateKeyObjectAttributes)
                {
                    if (attr.Item2.GeneratePfxSetByDefault)
                        objinit.Add(attr.Item1);
                }

                // If the token rejects the template, the exception goes to the outer catch, which
                // logs its message and returns false.
                _selectedSlot.CreateObject(objinit);


                outputstring += "08.0  Import Private Key.\r\n";

                // A failure creating the public key is logged here and ends the import with false,
                // so no certificate is imported without its public key.
                try
                {

                    // The public key template comes from the configured PublicKeyAttributes and is
                    // filled the same way, with a shorter set of types.
                    List<Tuple<IObjectAttribute, ClassAttribute>> publicKeyObjectAttributes = StringUtils.GetCreateDefaultAttributes(Pkcs11Admin.Instance.Config.PublicKeyAttributes);

                    for (int j = 0; j < publicKeyObjectAttributes.Count; j++)
                    {
                        IObjectAttribute objAttr = publicKeyObjectAttributes[j].Item1;
                        ClassAttribute classAttr = publicKeyObjectAttributes[j].Item2;

                        if (objAttr.Type == (ulong)CKA.CKA_CLASS)
                        {
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_CLASS, (ulong)CKO.CKO_PUBLIC_KEY), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_TOKEN)
                        {
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_TOKEN, true), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_PRIVATE)
                        {
                            // CKA_PRIVATE false lets the public key be read without a login,
                            // unlike the private key.
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_PRIVATE, false), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_LABEL)
                        {
                            byte[] arrayPlLabel = Encoding.ASCII.GetBytes(Keylable);
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_LABEL, arrayPlLabel), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_ID)//identifier
                        {
                            // The same ckaidValue as the private key, so the two objects pair by
                            // CKA_ID.
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_ID, ckaidValue), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_KEY_TYPE)
                        {
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_VERIFY)
                        {
                            // CKA_VERIFY true lets the public key check signatures made with the
                            // matching private key.
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_VERIFY, true), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_MODULUS)
                        {
                            // Modulus and public exponent are the same arrays given to the private
                            // key, so both objects describe one RSA key.
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_MODULUS, modulus), classAttr);


                        }
                        else if (objAttr.Type == (ulong)CKA.CKA_PUBLIC_EXPONENT)
                        {
                            publicKeyObjectAttributes[j] = new Tuple<IObjectAttribute, ClassAttribute>(factory.Create(CKA.CKA_PUBLIC_EXPONENT, publicExponent), classAttr);


                        }
                    }


                    // The same GeneratePfxSetByDefault filter as for the private key decides which
                    // attributes are sent.
                    List<IObjectAttribute> publicobj = new List<IObjectAttribute>();


                    foreach (Tuple<IObjectAttribute, ClassAttribute> attr in publicKeyObjectAttributes)
                    {
                        if (attr.Item2.GeneratePfxSetByDefault)
                            publicobj.Add(attr.Item1);
                    }


                    _selectedSlot.CreateObject(publicobj);


                    outputstring += "09.  Import Public Key.\r\n";
                }
                catch
                {
                    // The exception itself is discarded; only this fixed message reaches the log.
                    chk = false;
                    outputstring += "09.  Public Key function issue Try again -- .\r\n";
                    return chk;
                }


                // The certificate template is built with ckaidValue so that it links to the imported
                // key pair.
                List<Tuple<IObjectAttribute, ClassAttribute>> ObjectAttributes = _selectedSlot.ImportPfxCERSafeNet(pfxFileName, rawCertData, ckaidValue);

                if (_selectedSlot == null)
                    outputstring += "Slot not loaded.\r\n";
                if (ObjectAttributes == null)
                {
                    outputstring += "Object Attributes not found.\r\n";
                }

                // The certificate template is filtered by CreateSetByDefault, not by the
                // GeneratePfxSetByDefault flag used for the two keys.
                List<IObjectAttribute> objhandle = new List<IObjectAttribute>();


                foreach (Tuple<IObjectAttribute, ClassAttribute> attr in ObjectAttributes)
                {
                    if (attr.Item2.CreateSetByDefault)
                        objhandle.Add(attr.Item1);
                }

                // The certificate is created last, after both keys, and under the same ckaidValue
                // passed to ImportPfxCERSafeNet.
                _selectedSlot.CreateObject(objhandle);
                // This is reached only if the public key and the certificate object were created.
                chk = true;

                outputstring += "10.  Import encryption certificate .\r\n";
            }


            catch (Exception ex)
            {
                chk = false;
                // The message of any failure outside the public key step, such as XML reading,
                // private key or certificate creation, is appended here, and the method returns
                // false.
                outputstring = outputstring + ex.Message + ".\r\n";
            }
            return chk;
        }

        /// <summary>
        /// Looks for the key pair that has appeared in the slot since privateKeysBefore and
        /// publicKeysBefore were taken. When a new private and public key share a CKA_ID, that id
        /// is stored in Ckaid. Exceptions are swallowed, so a failure leaves Ckaid unchanged and
        /// logs nothing.
        /// </summary>
        private void GetCkaidForEncrymtoken()
        {
            try
            {
                // The slot's keys are split by CKA_CLASS so that private and public keys are each
                // compared only with their own earlier snapshot.
                List<Pkcs11KeyInfo> privatkeys = new List<Pkcs11KeyInfo>();
                List<Pkcs11KeyInfo> publickeys = new List<Pkcs11KeyInfo>();


                // If there is no slot or no key list, both lists stay empty, nothing is found and
                // Ckaid is left as it was.
                if (_selectedSlot != null && _selectedSlot.Keys != null)
                {
                    foreach (Pkcs11KeyInfo val in _selectedSlot.Keys)
                    {
                        // Other object classes are ignored.
                        if (val.CkaClass == (ulong)CKO.CKO_PRIVATE_KEY)
                            privatkeys.Add(val);
                        else if (val.CkaClass == (ulong)CKO.CKO_PUBLIC_KEY)
                            publickeys.Add(val);
                    }
                }

                // Only the first private key whose CKA_ID is absent from the earlier snapshot is
                // taken, even if several keys are new. Keys without a CKA_ID are skipped.
                Pkcs11KeyInfo newPrivKeyPair1 = privatkeys.FirstOrDefault(k => k.CkaId != null && !privateKeysBefore.Any(b => b.CkaId != null && b.CkaId.SequenceEqual(k.CkaId)));

                // Public keys follow the same rule: the first one whose CKA_ID is missing from
                // publicKeysBefore, with null ids skipped.
                Pkcs11KeyInfo newPublKeyPair2 = publickeys.FirstOrDefault(k => k.CkaId != null && !publicKeysBefore.Any(b => b.CkaId != null && b.CkaId.SequenceEqual(k.CkaId)));

                // Both new keys must exist and their CKA_IDs must match byte for byte. For
                // example, ids ending in bytes 31 and 32 differ, so Ckaid is kept and no line is
                // logged.
                if((newPrivKeyPair1 != null && newPublKeyPair2 != null) && newPrivKeyPair1.CkaId.SequenceEqual(newPublKeyPair2.CkaId))
                {
                    // Ckaid now holds the new pair's CKA_ID bytes and replaces the value built
                    // from the tick count.
                    Ckaid = newPrivKeyPair1.CkaId;

                    outputstring += "14.0 New key pair successfully generated and matched.\r\n";

                }

            }
            catch (Exception)
            {



            }

        }
        #endregion

        #endregion
    }
}
