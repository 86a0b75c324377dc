/*
 * Drives the document signer downloads through the application's own forms against the stage
 * service. A row of the class tested first yields a password-protected PFX, and a row of another
 * class posts a CSR and saves the certificate issued for it. The PFX and CER dialogs must refuse
 * bad input without writing files. Dialogs opened by a row click are answered by handlers
 * registered with ui.On before the click. Each test then checks the saved file, the stored row's
 * download status, or the reports the service recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using IxbeVik;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace IxbeVik.Tests
{
    /// <summary>
    /// Sharing the stage collection stops xUnit from running these tests in parallel with the other
    /// classes that drive the same Stage service and token.
    /// </summary>
    [Collection("stage")]
    public class DocumentSignerTests
    {
        [Fact]
        public void Class2Row_FromTheList_SavesASigningPfxThatOpensWithThePassword()
        {
            // The service is started first because an earlier test in the collection may have
            // stopped it.
            Stage.StartService();
            string folder = Stage.NewFolder();
            Ui.Run(ui =>
            {
                // This handler is registered before the click, so the PFX dialog, once it opens,
                // gets a folder and a matching password pair and the download goes on unattended.
                ui.On<frmDocPfx>(f => Stage.SubmitPassword(f, folder, "Doc@2004", "Doc@2004"));
                Stage.ClickRow(ui, "2004", "DOC2004");
                Assert.Contains(ui.Messages, m => m.Contains("downloaded successfully"));
            });
            // The saved file's name is fixed, so the test opens it directly. The same password
            // must open it, and the file must carry the private key.
            byte[] pfx = File.ReadAllBytes(Path.Combine(folder, "XTCert2004.pfx"));
            X509Certificate2 certificate = new X509Certificate2(pfx, "Doc@2004", X509KeyStorageFlags.Exportable);
            Assert.Equal("Ravi Kumar", certificate.GetNameInfo(X509NameType.SimpleName, false));
            Assert.True(certificate.HasPrivateKey);
            // A status of 1 on the stored row shows that the download was recorded for this
            // application and challenge code.
            Assert.Equal("1", Stage.Row("2004", "DOC2004").dsc_download_status);
        }

        [Fact]
        public void PfxDialog_MissingFolderBadPasswordOrNoService_DownloadsNothing()
        {
            // No row is clicked in this test, so the application id and challenge code that the
            // dialog uses are set on Program directly.
            Program.APPNo = "2004";
            Program.ChCode = "DOC2004";
            string folder = Stage.NewFolder();
            // The report count is taken before any submit, so refused entries can be shown to add
            // no report.
            int reports = Stage.Reports().Count;
            try
            {
                Ui.Run(ui =>
                {
                    frmDocPfx form = new frmDocPfx();
                    form.Show();
                    // The dialog is refused three times in order: no folder, then no password,
                    // then a mismatched confirmation. Each refusal shows one message and leaves
                    // the same form open for the next submit.
                    Stage.SubmitPassword(form, "", "Doc@2004", "Doc@2004");
                    Stage.SubmitPassword(form, folder, "", "");
                    Stage.SubmitPassword(form, folder, "Doc@2004", "Doc@2005");
                    Assert.Equal(3, ui.Messages.Count);
                    Assert.Contains("Please select download location in your local System.", ui.Messages[0]);
                    Assert.Contains("Please Set Password.", ui.Messages[1]);
                    Assert.Contains("Confirm Password not match.", ui.Messages[2]);
                    Assert.Equal(reports, Stage.Reports().Count);

                    // The service goes away: the failure is shown and its progress window closed.
                    Stage.StopService();
                    Stage.SubmitPassword(form, folder, "Doc@2004", "Doc@2004");
                    Assert.Contains("DOCUMENT SIGNER CERTIFICATE Failed to download.", ui.Messages.Last());
                    // The progress window closes after the failure message, so the test waits for
                    // it instead of checking at once.
                    ui.Until(() => !Application.OpenForms.OfType<frmProgress>().Any());
                });
            }
            finally
            {
                // The service is restarted in finally, so a failed assertion does not leave later
                // tests without a service.
                Stage.StartService();
            }
            // This is checked after the UI run. None of the four submits, including the failed
            // download, may leave a file in the folder.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void OtherClassRow_FromTheList_SavesTheCertificateIssuedForTheCsr()
        {
            Stage.StartService();
            // A fresh 2048-bit RSA pair is made and the PKCS#10 request is signed with it. The
            // issued certificate must carry this exact public key, which proves the service signed
            // the submitted request.
            IAsymmetricCipherKeyPairGenerator generator = GeneratorUtilities.GetKeyPairGenerator("RSA");
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            Pkcs10CertificationRequest csr = new Pkcs10CertificationRequest("SHA256WITHRSA", new X509Name("CN=Nisha Patel"), keys.Public, null, keys.Private);
            string csrFile = Path.Combine(Stage.NewFolder(), "2005.csr");
            File.WriteAllBytes(csrFile, csr.GetEncoded());
            string folder = Stage.NewFolder();
            frmDSCList list = null;
            Ui.Run(ui =>
            {
                // The validity chooser is closed without a choice, and the CER dialog still opens
                // after it.
                ui.On<frmCertType>(f => f.Close());
                ui.On<frmDocCER>(f =>
                {
                    // The handler fills the CSR path and the output folder, then clicks BtnOtp to
                    // send the request.
                    Priv.Type(f, "txtCSRPath", csrFile);
                    Priv.Type(f, "txtCERPath", folder);
                    Priv.Click(f, "BtnOtp");
                });
                // ClickRow returns the list form, which is kept so the CER dialog it created can
                // be read afterwards.
                list = Stage.ClickRow(ui, "2005", "DOC2005");
                Assert.Contains(ui.Messages, m => m.Contains("DOCUMENT SIGNER CERTIFICATE downloaded successfully."));
            });
            // Single() checks that exactly one .cer file was written, and the parser reads that
            // file.
            Org.BouncyCastle.X509.X509Certificate issued = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Directory.GetFiles(folder, "*.cer").Single()));
            Assert.Equal(keys.Public, issued.GetPublicKey());
            Assert.Equal("CN=Nisha Patel", issued.SubjectDN.ToString());
            Assert.True(Priv.Get<frmDocCER>(list, "docderfrm").DOCFlag);
            Assert.Equal("1", Stage.Row("2005", "DOC2005").dsc_download_status);
        }

        [Fact]
        public void CerDialog_MissingOrRefusedCsr_FailsAndIsReported()
        {
            Stage.StartService();
            // The form is created without a row, so the application id and challenge code are set
            // on Program.
            Program.APPNo = "2005";
            Program.ChCode = "DOC2005";
            string notCsr = Path.Combine(Stage.NewFolder(), "notes.csr");
            File.WriteAllText(notCsr, "not a certificate request");
            string folder = Stage.NewFolder();
            frmDocCER form = null;
            Ui.Run(ui =>
            {
                form = new frmDocCER();
                form.Show();
                Priv.Type(form, "txtCERPath", folder);
                // With no CSR path the dialog stops before any download, so exactly one message
                // exists.
                Priv.Click(form, "BtnOtp");
                Assert.Contains("Please select the CSR file made for this application.", ui.Messages.Single());
                // A .csr file that holds plain text gets past the path check but fails the
                // download. The failure is then reported under getdscdownloadfailed for this
                // application.
                Priv.Type(form, "txtCSRPath", notCsr);
                Priv.Click(form, "BtnOtp");
                Assert.Contains("DOCUMENT SIGNER CERTIFICATE Failed to download", ui.Messages.Last());
            });
            Assert.False(form.DOCFlag);
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Contains(Stage.Reports(), r => (string)r["endpoint"] == "getdscdownloadfailed" && (string)r["applicationid"] == "2005");
        }
    }
}
