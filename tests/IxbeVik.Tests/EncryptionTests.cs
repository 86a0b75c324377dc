/*
 * Covers the encryption certificate download. Answering Yes to the token question imports the
 * chain and a key pair into a PKCS#11 token, and answering No saves a PFX to a folder. The
 * password dialog and Callp12API refuse bad input. Token tests start from a fresh token and read
 * it back with Pkcs11Slot.Reload, matching the issued certificate to its keys by CKA_ID. Dialogs
 * and questions are answered by handlers set before the action that raises them.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using IxbeVik;
using IxbeVik.Models;
using Net.Pkcs11Admin;
using Org.BouncyCastle.X509;
using Xunit;

namespace IxbeVik.Tests
{
    [Collection("stage")]
    public class EncryptionTests
    {
        [Fact]
        public void EncryptionRow_FromTheListAnsweringYes_ImportsChainAndEncryptionKeysIntoTheToken()
        {
            Stage.StartService();
            // Starting from a fresh token lets Single and the exact lists below see only the
            // objects from this import.
            Stage.FreshToken();
            Ui.Run(ui =>
            {
                // The token check is accepted as shown. The password dialog gets an empty folder,
                // because the import path is expected to succeed without one.
                ui.On<frmChkToken>(f => Priv.Click(f, "BtnSubmit"));
                ui.On<frmP12Pwd>(f => Stage.SubmitPassword(f, "", "Enc@2002", "Enc@2002"));
                // Every question is answered OK except the token question, which is answered Yes
                // to take the import path.
                ui.Answer = t => t.Contains("USB token?") ? "Yes" : "OK";
                Stage.ClickRow(ui, "2002", "ENC2002");
                Assert.Contains(ui.Messages, m => m.Contains("Encryption Certificate downloaded successfully and imported to the token"));
            });
            Assert.Equal("1", Stage.Row("2002", "ENC2002").p12_download_status);
            Pkcs11Slot slot = Pkcs11Admin.Instance.Library.Slots.First();
            // Keys and Certificates are only refilled by Reload through the slot's session, so
            // without this call they would hold an earlier reload's lists.
            slot.Reload();
            // Chain certificates go in through ImportCertificate, which sets no CKA_ID, so an
            // empty id picks them out. Their labels are the file names they were given.
            Assert.Equal(new[] { "ca.cer", "root.cer", "subca.cer" }, slot.Certificates.Where(c => c.CkaId.Length == 0).Select(c => c.CkaLabel).OrderBy(l => l));
            Pkcs11CertificateInfo issued = slot.Certificates.Single(c => c.CkaId.Length > 0);
            Assert.StartsWith("CN=Vikram Shah", new X509CertificateParser().ReadCertificate(issued.CkaValue).SubjectDN.ToString());
            // Class 2 is CKO_PUBLIC_KEY and class 3 is CKO_PRIVATE_KEY. Exactly one of each must
            // share the issued certificate's CKA_ID.
            Assert.Equal(new ulong[] { 2, 3 }, slot.Keys.Where(k => k.CkaId.SequenceEqual(issued.CkaId)).Select(k => k.CkaClass).OrderBy(c => c));
        }

        [Fact]
        public void EncryptionRow_OnAnMToken_PairsTheImportedKeysAndCertificateByOneCkaId()
        {
            Stage.StartService();
            Stage.FreshToken();
            // This driver path is loaded into the shared Pkcs11Admin instance before the main form
            // runs, so the import goes through it.
            Pkcs11Admin.Instance.LoadLibrary(@"C:\Windows\SysWOW64\CryptoIDA_pkcs11.dll", null, null, false, false);
            // The row is selected through Stage rather than clicked in the list, and the main form
            // is then shown directly.
            Stage.SelectRow("2002", "ENC2002", "Encryption", "0", "M");
            Ui.Run(ui =>
            {
                ui.On<frmP12Pwd>(f => Stage.SubmitPassword(f, "", "Enc@2002", "Enc@2002"));
                new Mainfrm().ShowDialog();
                Assert.Contains(ui.Messages, m => m.Contains("Encryption Certificate downloaded successfully and imported to the token"));
            });
            Pkcs11Slot slot = Pkcs11Admin.Instance.Library.Slots.First();
            slot.Reload();
            // CreateObject gives a key with an empty CKA_ID the SHA-1 of its modulus, so the match
            // below holds only if the certificate carries that same id.
            Pkcs11CertificateInfo issued = slot.Certificates.Single(c => c.CkaLabel.EndsWith(".pfx"));
            Assert.NotEmpty(issued.CkaId);
            Assert.Equal(new ulong[] { 2, 3 }, slot.Keys.Where(k => k.CkaId.SequenceEqual(issued.CkaId)).Select(k => k.CkaClass).OrderBy(c => c));
        }

        [Fact]
        public void EncryptionRow_FromTheListAnsweringNo_SavesAPfxThatOpensWithThePassword()
        {
            Stage.StartService();
            string folder = Stage.NewFolder();
            Ui.Run(ui =>
            {
                ui.On<frmP12Pwd>(f => Stage.SubmitPassword(f, folder, "Enc@2002", "Enc@2002"));
                // Answering No keeps the token out of the run, and the PFX is saved into the
                // folder given to the password dialog.
                ui.Answer = t => t.Contains("USB token?") ? "No" : "OK";
                Stage.ClickRow(ui, "2002", "ENC2002");
            });
            // The saved file's name is not known in advance, so Single both checks that one file
            // exists and returns its path.
            string pfx = Directory.GetFiles(folder).Single();
            Assert.EndsWith(".pfx", pfx);
            X509Certificate2 certificate = new X509Certificate2(File.ReadAllBytes(pfx), "Enc@2002", X509KeyStorageFlags.Exportable);
            Assert.Equal("Vikram Shah", certificate.GetNameInfo(X509NameType.SimpleName, false));
            Assert.True(certificate.HasPrivateKey);
            Assert.Contains(Stage.Reports(), r => (string)r["endpoint"] == "getp12downloadNow" && (string)r["applicationid"] == "2002");
        }

        [Fact]
        public void PasswordDialog_BadEntriesAreRefusedAndCloseDownloadsNothing()
        {
            Stage.StartService();
            // Only the password dialog matters here, and it opens when the main form starts with
            // this row selected.
            Stage.SelectRow("2002", "ENC2002", "Encryption", "0", "A");
            string folder = Stage.NewFolder();
            Mainfrm main = null;
            Ui.Run(ui =>
            {
                ui.On<frmP12Pwd>(f =>
                {
                    // There are four refusals in order: no folder, no password, no confirmation,
                    // then a mismatch. BtnClose then ends the dialog without a download.
                    Stage.SubmitPassword(f, "", "Enc@2002", "Enc@2002");
                    Stage.SubmitPassword(f, folder, "", "Enc@2002");
                    Stage.SubmitPassword(f, folder, "Enc@2002", "");
                    Stage.SubmitPassword(f, folder, "Enc@2002", "Enc@2003");
                    Priv.Click(f, "BtnClose");
                });
                main = new Mainfrm();
                main.ShowDialog();
                // Exactly four messages are shown, so closing the dialog adds none.
                Assert.Equal(4, ui.Messages.Count);
                Assert.Contains("Please select download location in your local System.", ui.Messages[0]);
                Assert.Contains("Please Set Password.", ui.Messages[1]);
                Assert.Contains("Please enter Confirm Password.", ui.Messages[2]);
                Assert.Contains("Confirm Password not match.", ui.Messages[3]);
            });
            // Because the dialog was closed, Downloaded stays false, and no file or report
            // follows.
            Assert.False(Priv.Get<bool>(main, "Downloaded"));
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Empty(Stage.Reports());
        }

        [Fact]
        public void Callp12API_RefusedOrUnsavable_ReturnsFalse()
        {
            Stage.StartService();
            Ui.Run(ui =>
            {
                // With P12InSys false the password is never asked, so Callp12API fails at once
                // with its message.
                Program.P12InSys = false;
                Mainfrm main = new Mainfrm();
                Priv.Set(main, "ApplicationNo", "2002");
                Priv.Set(main, "ChallengeCode", "ENC2002");
                // A successful issuance with a common name is injected so that Callp12API gets
                // past that data to the password step.
                Priv.Set(main, "IssunceParams", new ParamIssuance() { success = "true", message = new ParamMessage() { commonName = "Vikram Shah" } });
                Assert.False((bool)Priv.Call(main, "Callp12API"));
                Assert.Contains(ui.Messages, m => m.Contains("PFX password not set."));

                Program.P12InSys = true;
                // PFXCertpwd returns true for a folder that does not exist, so the failure only
                // shows when Callp12API tries to save. Callp12API then returns false and writes
                // step 09.2 to outputstring.
                ui.On<frmP12Pwd>(f => Stage.SubmitPassword(f, Path.Combine(Stage.Work, "no-such-folder"), "Enc@2002", "Enc@2002"));
                Assert.True((bool)Priv.Call(main, "PFXCertpwd"));
                Assert.False((bool)Priv.Call(main, "Callp12API"));
                Assert.Contains("09.2 Encryption certificate not received.", Priv.Get<string>(main, "outputstring"));
            });
        }
    }
}
