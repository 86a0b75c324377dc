/*
 * End-to-end tests of Mainfrm's signature certificate download job, run against the service and
 * token that Stage starts and recreates, with every window step on Ui.Run's own thread. A test
 * usually resets the service and token, loads the driver into the process-wide Pkcs11Admin, and
 * sets the Program values a row click would set. It then opens Mainfrm through RunJob and waits
 * for the window to close. Assertions read the window's private fields through Priv, the message
 * boxes Ui captured, the endpoint:code reports the service wrote, and the objects left on the
 * token's first slot.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxbeVik;
using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Org.BouncyCastle.X509;
using Xunit;

namespace IxbeVik.Tests
{
    /// <summary>
    /// The collection shares StageFixture, which starts the service once, and keeps these tests
    /// from running in parallel with the others that use the same service and token.
    /// </summary>
    [Collection("stage")]
    public class SignatureTests
    {
        [Fact]
        public void SignatureRow_FromTheList_PutsKeyPairChainAndCertificateOnTheToken()
        {
            // The service is restarted with its seeded rows and the token recreated empty, so the
            // row is still pending and the slot holds no objects.
            Stage.StartService();
            Stage.FreshToken();
            Ui.Run(ui =>
            {
                // The certificate-type window is closed and the token choice submitted with its
                // default radio button, so the row click goes on to the download.
                ui.On<frmCertType>(f => f.Close());
                ui.On<frmChkToken>(f => Priv.Click(f, "BtnSubmit"));
                // ClickRow logs in as the subscriber, shows the list and clicks the first row; the
                // list's download window is added to Ui.Seen so it is disposed with the rest.
                frmDSCList list = Stage.ClickRow(ui, "2001", "SIG2001");
                Assert.Null(Priv.Get<DataGridView>(list, "dataGridDSCList").DataSource);
            });
            // The status is read back through a fresh login to the service, not from any window,
            // so it shows what the job reported.
            Assert.Equal("1", Stage.Row("2001", "SIG2001").dsc_download_status);
            Pkcs11Slot slot = Pkcs11Admin.Instance.Library.Slots.First();
            // Reload rereads the slot so the objects the job wrote are visible here.
            slot.Reload();
            // Chain certificates carry an empty CKA_ID, so this filter picks just the three chain
            // labels; sorting makes the check independent of storage order.
            Assert.Equal(new[] { "ca.cer", "root.cer", "subca.cer" }, slot.Certificates.Where(c => c.CkaId.Length == 0).Select(c => c.CkaLabel).OrderBy(l => l));
            // Single fails on zero or several certificates with an id, so exactly one issued
            // certificate must be on the token.
            Pkcs11CertificateInfo issued = slot.Certificates.Single(c => c.CkaId.Length > 0);
            Assert.StartsWith("CN=Asha Rao", new X509CertificateParser().ReadCertificate(issued.CkaValue).SubjectDN.ToString());
            // Two objects sharing the issued certificate's id are its key pair.
            Assert.Equal(2, slot.Keys.Count(k => k.CkaId.SequenceEqual(issued.CkaId)));
        }

        [Fact]
        public void TokenPin_DefaultRefused_PromptedPinLogsInAndTwoWrongPinsEndTheJob()
        {
            Stage.StartService();
            // The user PIN differs from the default that FreshToken uses elsewhere, so the job
            // must prompt for the PIN.
            Stage.FreshToken("11112222");
            // RunJob opens Mainfrm directly, without the list or the token choice, so the driver
            // has to be loaded beforehand.
            LoadDriver();
            Stage.SelectRow("2001", "SIG2001", "Signature", "0", "E");
            // Each PIN window is collected so the test can count the prompts and dispose them on
            // the UI thread that created them.
            List<TokenLog> prompts = new List<TokenLog>();
            Ui.Run(ui =>
            {
                Answer(ui, prompts, "11112222");
                Assert.True(Priv.Get<bool>(RunJob(), "Downloaded"));
                Assert.Contains("Signature Certificate downloaded successfully", ui.Messages.Single());
                prompts.ForEach(p => p.Dispose());
            });
            // A single prompt means the first typed PIN was accepted.
            Assert.Single(prompts);
            Assert.Equal(new[] { "getdscstatus:3", "getdscdownloadcomplete:1" }, Reports());

            // The service is not restarted, so its reports keep accumulating across both halves of
            // the test.
            Stage.FreshToken("11112222");
            LoadDriver();
            prompts.Clear();
            Ui.Run(ui =>
            {
                // Every prompt now gets a wrong PIN.
                Answer(ui, prompts, "99999999");
                Assert.False(Priv.Get<bool>(RunJob(), "Downloaded"));
                // One wrong PIN gives a retry message, and the second ends the job with a reset
                // message, so exactly two boxes and two prompts appear.
                Assert.Equal(2, ui.Messages.Count);
                Assert.Contains("Please insert correct PIN.", ui.Messages[0]);
                Assert.Contains("Please reset PIN and try again.", ui.Messages[1]);
                prompts.ForEach(p => p.Dispose());
            });
            Assert.Equal(2, prompts.Count);
            // The failed run adds only a status report after the first run's two, with no
            // completion report.
            Assert.Equal(new[] { "getdscstatus:3", "getdscdownloadcomplete:1", "getdscstatus:3" }, Reports());
        }

        [Fact]
        public void Chain_AlreadyOnTheToken_IsFoundAndNotImportedAgain()
        {
            Stage.FreshToken();
            LoadDriver();
            Stage.SelectRow("2001", "SIG2001", "Signature", "0", "E");
            Ui.Run(ui =>
            {
                // A first Mainfrm puts the chain on the token by calling the three download
                // methods directly, and is disposed before the job runs.
                using (Mainfrm first = new Mainfrm())
                {
                    Priv.Call(first, "LoadLibraryForToken");
                    Priv.Call(first, "TokenLogin", "12345678");
                    // Each download method takes its URL from the test's app configuration and
                    // returns true when it succeeds.
                    Assert.True((bool)Priv.Call(first, "RootCerDwn", ConfigurationManager.AppSettings["RootCertURL"]));
                    Assert.True((bool)Priv.Call(first, "CACerDwn", ConfigurationManager.AppSettings["VallabexCAURL"]));
                    Assert.True((bool)Priv.Call(first, "SubCaCerDwn", ConfigurationManager.AppSettings["VallabexSubCAURL"]));
                }
                Mainfrm second = RunJob();
                Assert.True(Priv.Get<bool>(second, "Downloaded"));
                // The job's log shows it found all three chain certificates already present.
                Assert.Contains("06.0 Chain on token - Root:True CA:True Sub CA:True", Priv.Get<string>(second, "outputstring"));
            });
            Pkcs11Slot slot = Pkcs11Admin.Instance.Library.Slots.First();
            slot.Reload();
            // One object per label proves the job imported no second copy of any chain
            // certificate.
            foreach (string label in new[] { "root.cer", "ca.cer", "subca.cer" })
            {
                Assert.Single(slot.Certificates, c => c.CkaLabel == label);
            }
        }

        [Fact]
        public void CreateCSRFromKeyNew_NoNewPairBesideAnExistingKey_StopsBeforeTheCsr()
        {
            Stage.FreshToken();
            LoadDriver();
            Ui.Run(ui =>
            {
                using (Mainfrm m = new Mainfrm())
                {
                    Priv.Set(m, "UserName", "Asha Rao");
                    Priv.Call(m, "LoadLibraryForToken");
                    Priv.Call(m, "TokenLogin", "12345678");
                    // Reading the keys after GenerateKeyPair makes the new pair count among the
                    // existing ones. The CSR step is then expected to stop at its 14.1 comparison,
                    // so no 14.2 entry appears in the log.
                    Assert.True((bool)Priv.Call(m, "GenerateKeyPair"));
                    Assert.Equal(2, Priv.Call(m, "Readexistingkeys"));
                    Assert.False((bool)Priv.Call(m, "CreateCSRFromKeyNew"));
                    string log = Priv.Get<string>(m, "outputstring");
                    Assert.Contains("14.1 New key pair vs existing key(1)  Not matched.", log);
                    Assert.DoesNotContain("14.2", log);
                }
            });
        }

        [Fact]
        public void AddServerParamToTokenParam_MapsEachDnNameToItsServerField()
        {
            Ui.Run(ui =>
            {
                using (Mainfrm m = new Mainfrm())
                {
                    ParamMessage message = new ParamMessage();
                    // Every ParamMessage property gets "v-" plus its own name, so each returned
                    // value shows which server field a DN name was mapped to.
                    foreach (PropertyInfo p in typeof(ParamMessage).GetProperties())
                    {
                        p.SetValue(message, "v-" + p.Name);
                    }
                    // Clearing title checks that an empty server value comes back empty.
                    message.title = "";
                    Priv.Set(m, "ServerParams", new ParamResponse { message = message });
                    // The Oid is the same on every call, so only Name selects the field.
                    Func<string, string> map = name => (string)Priv.Call(m, "AddServerParamToTokenParam", new DnEntryDefinition { Name = name, Oid = "2.5.4.3" });
                    foreach (string name in new[] { "commonName", "serialNumber", "countryName", "telephoneNumber", "stateOrProvinceName", "postalCode",
                        "organizationName", "organizationalUnitName", "organisationidentifier", "emailAddress" })
                    {
                        Assert.Equal("v-" + name, map(name));
                    }
                    Assert.Equal("", map("title"));
                    // Pseudonym has no field, and CommonName differs from commonName only in case.
                    // Both give an empty string: the lookup is case-sensitive and an unknown name
                    // does not throw.
                    Assert.Equal("", map("Pseudonym"));
                    Assert.Equal("", map("CommonName"));
                    // With no server parameters at all, the mapping also returns empty instead of
                    // failing.
                    Priv.Set(m, "ServerParams", null);
                    Assert.Equal("", map("commonName"));
                }
            });
        }

        [Fact]
        public void SignatureJob_Failures_AreShownAndReported()
        {
            Stage.StartService();
            Stage.SelectRow("2001", "SIG2001", "Signature", "0", "E");
            try
            {
                // Loading a driver that does not exist must leave no library loaded; the exception
                // is swallowed because only that end state matters.
                Pkcs11Admin.Instance.LoadLibrary("nosuch.dll", null, null, false, false);
            }
            catch (Exception)
            {
            }
            Assert.Null(Pkcs11Admin.Instance.Library);
            Ui.Run(ui =>
            {
                // With no library, the job's only message asks for the token driver, and the
                // service records just a status report.
                RunJob();
                Assert.Contains("install token driver", ui.Messages.Single());
            });
            Assert.Equal(new[] { "getdscstatus:2" }, Reports());

            // The wrong challenge code is rejected by the service; the failure report follows the
            // earlier status report.
            Stage.SelectRow("2001", "WRONG", "Signature", "0", "E");
            Ui.Run(ui =>
            {
                RunJob();
                Assert.Contains("Invalid application id or challenge code.", ui.Messages.Single());
            });
            Assert.Equal(new[] { "getdscstatus:2", "getdscdownloadfailed:9" }, Reports());

            Stage.SelectRow("2001", "SIG2001", "Signature", "0", "E");
            // Stopping the service after a valid row is selected makes every request of the job
            // fail.
            Stage.StopService();
            try
            {
                Ui.Run(ui =>
                {
                    Mainfrm m = RunJob();
                    Assert.Equal(2, ui.Messages.Count);
                    Assert.StartsWith("Network connection error detected.", ui.Messages[0]);
                    Assert.Contains("DSC failed to download.", ui.Messages[1]);
                    // No 02. entry means the job stops at the network check, before its second
                    // step.
                    Assert.DoesNotContain("02.", Priv.Get<string>(m, "outputstring"));
                    Assert.False(Priv.Get<bool>(m, "Downloaded"));
                });
            }
            finally
            {
                // The service is restarted in finally so later tests in the collection find it
                // running.
                Stage.StartService();
            }
        }

        private static void LoadDriver()
        {
            // Loads the driver into the process-wide Pkcs11Admin, whose first slot the tests
            // inspect afterwards.
            Pkcs11Admin.Instance.LoadLibrary(@"C:\Windows\SysWOW64\eps2003csp11v2.dll", null, null, false, false);
        }

        private static Mainfrm RunJob()
        {
            // ShowDialog blocks until the window is closed. The disposed form is still returned so
            // its private fields can be read afterwards.
            Mainfrm m = new Mainfrm();
            m.ShowDialog();
            m.Dispose();
            return m;
        }

        private static void Answer(Ui ui, List<TokenLog> prompts, string pin)
        {
            // Registers a handler for every PIN window: it records the window, types the PIN and
            // presses OK.
            ui.On<TokenLog>(f =>
            {
                prompts.Add(f);
                Priv.Type(f, "textBoxPin", pin);
                Priv.Click(f, "BtnOk");
            });
        }

        private static List<string> Reports()
        {
            // Flattens each report to endpoint:ResponseCode. For example, a getdscstatus call
            // answered with 3 becomes "getdscstatus:3".
            return Stage.Reports().Select(r => r["endpoint"] + ":" + r["ResponseCode"]).ToList();
        }
    }
}
