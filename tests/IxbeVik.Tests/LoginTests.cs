/*
 * Exercises the login window against the stage service. The tests cover the start-up version check
 * and its footer, applicant and officer logins with their refusals, the Ctrl+Shift shortcuts that
 * switch panels, and the close confirmation. They also cover the validity year chooser, and how
 * the service calls handle a rejected version, a stopped service and replies that are not login
 * answers. Most tests show frmLog through Shown, which waits until the start check rewrites the
 * footer. Log assertions read only the lines added after a count taken at the start of the test.
 */
using System.Linq;
using System.Net;
using System.Windows.Forms;
using IxbeVik;
using Xunit;

namespace IxbeVik.Tests
{
    [Collection("stage")]
    public class LoginTests
    {
        /// <summary>
        /// This is the exact text shown when the service cannot be reached. The footer shows the
        /// same text with each newline replaced by two spaces.
        /// </summary>
        private const string NoConnection = "No internet connection detected.\nPlease check your network connection and try again.";

        [Fact]
        public void Start_ShowsTheConfiguredVersionInTheFooter()
        {
            Ui.Run(ui =>
            {
                frmLog login = Shown(ui);
                // After the start check the footer ends with the configured version, and an
                // accepted version shows no message box.
                Assert.EndsWith("| V 1.0.0", Priv.Get<Label>(login, "labelComp").Text);
                Assert.Empty(ui.Messages);
            });
        }

        [Fact]
        public void Start_RejectedVersion_OpensFrmVersionWithTheServiceMessage()
        {
            Ui.Run(ui =>
            {
                string shown = null;
                // The handler captures FrmVersion's message and then closes the form, so the run
                // can go on.
                ui.On<FrmVersion>(f => { shown = Priv.Get<Label>(f, "lblMessage").Text; f.Close(); });
                // The older version passed in makes the service reject the check and name the
                // version to install.
                frmLog login = Shown(ui, "0.9.0");
                Assert.EndsWith("| V 0.9.0", Priv.Get<Label>(login, "labelComp").Text);
                Assert.Equal("Please install version 1.0.0 of the application to continue.", shown);
            });
        }

        [Fact]
        public void Start_ServiceDown_ShowsTheConnectionMessageInTheFooter()
        {
            // Stopping the service before the window opens makes the start check itself fail.
            Stage.StopService();
            try
            {
                Ui.Run(ui =>
                {
                    frmLog login = Shown(ui);
                    // Exactly one message box appears, and the footer carries the same text on one
                    // line.
                    Assert.Equal(new[] { NoConnection }, ui.Messages);
                    Assert.Equal(NoConnection.Replace("\n", "  "), Priv.Get<Label>(login, "labelComp").Text);
                });
            }
            finally
            {
                Stage.StartService();
            }
        }

        [Fact]
        public void ApplicantLogin_ValidCode_OpensTheListWithTheApplicantRow()
        {
            // The log line count is taken first, so the assertion after the run reads only this
            // login's lines.
            int from = Stage.LogLines().Length;
            Ui.Run(ui =>
            {
                frmLog login = Shown(ui);
                Priv.Type(login, "txtAppId", "2001");
                Priv.Type(login, "txtChCode", "SIG2001");
                Priv.Click(login, "btnAppSubmit");
                // Column 1 holds the application id, and the one row matches the applicant record
                // count of 1 logged below.
                Assert.Equal(new[] { "2001" }, ListRows(ui).Select(r => r.Cells[1].Value.ToString()));
                Assert.False(login.Visible);
            });
            Assert.Contains(Stage.LogLines().Skip(from), l => l.EndsWith("1.1 Login on application id:2001, Applicant record count is: 1"));
        }

        [Fact]
        public void ApplicantLogin_MissingFieldOrWrongCode_ShowsItsMessageAndStays()
        {
            Ui.Run(ui =>
            {
                frmLog login = Shown(ui);
                // There are three submits in order: both fields empty, an id without a code, then
                // a wrong code. The wrong code's reply comes from the service, so the test waits
                // until all three messages are in.
                Priv.Click(login, "btnAppSubmit");
                Priv.Type(login, "txtAppId", "2001");
                Priv.Click(login, "btnAppSubmit");
                Priv.Type(login, "txtChCode", "WRONG");
                Priv.Click(login, "btnAppSubmit");
                ui.Until(() => ui.Messages.Count == 3);
                Assert.StartsWith("Subscriber application id is required.", ui.Messages[0]);
                Assert.StartsWith("Subscriber challenge is required.", ui.Messages[1]);
                // The service's message is shown verbatim, including its trailing CRLF.
                Assert.Equal("Invalid application id or challenge code.\r\n", ui.Messages[2]);
                Assert.True(login.Visible);
                // No DscMaster opens, so a refused login never reaches the list.
                Assert.Empty(Application.OpenForms.OfType<DscMaster>());
            });
        }

        [Fact]
        public void OfficerLogin_CtrlShiftA_OpensTheOfficersList()
        {
            // Program.loginid is cleared first, so the later assertion proves that the officer
            // login set it.
            Program.loginid = "";
            Ui.Run(ui =>
            {
                frmLog login = Shown(ui);
                // Ctrl+Shift+A switches to the officer panel.
                Key(login, Keys.A);
                Assert.True(Priv.Get<Panel>(login, "PnlUser").Visible);
                Priv.Type(login, "txtUserId", "officer@ca.local");
                Priv.Type(login, "txtPassword", "Officer@123");
                Priv.Click(login, "BtnUsrSubmit");
                // The officer sees five rows, where an applicant login lists only its own row.
                Assert.Equal(5, ListRows(ui).Length);
                Assert.Equal("RA1001", Program.loginid);
                Assert.False(login.Visible);
            });
        }

        [Fact]
        public void OfficerLogin_WrongPassword_ShowsTheServiceMessage_CtrlShiftUReturns()
        {
            int from = Stage.LogLines().Length;
            Ui.Run(ui =>
            {
                frmLog login = Shown(ui);
                Key(login, Keys.A);
                Priv.Type(login, "txtUserId", "officer@ca.local");
                Priv.Type(login, "txtPassword", "wrong");
                Priv.Click(login, "BtnUsrSubmit");
                ui.Until(() => ui.Messages.Count == 1);
                Assert.Equal("Dear Admin, Invalid admin id or password.\r\n", ui.Messages[0]);
                // Ctrl+Shift+U switches back to the applicant panel after the refusal.
                Key(login, Keys.U);
                Assert.True(Priv.Get<Panel>(login, "PnlApp").Visible);
            });
            Assert.Contains(Stage.LogLines().Skip(from), l => l.Contains("1.3 Checking Admin (officer@ca.local) Authentication : Fail."));
        }

        [Fact]
        public void CloseButton_AsksFirst_NoKeepsTheWindow_YesClosesIt()
        {
            Ui.Run(ui =>
            {
                frmLog login = Shown(ui);
                // The first answer, No, keeps the window open. The second answer, Yes, disposes
                // it. Both clicks ask the same question.
                ui.Answer = t => "No";
                Priv.Click(login, "btnAppClose");
                Assert.True(login.Visible);
                ui.Answer = t => "Yes";
                Priv.Click(login, "btnAppClose");
                Assert.True(login.IsDisposed);
                Assert.Equal(2, ui.Messages.Count(t => t == "Are you sure you want to exit?"));
            });
        }

        [Fact]
        public void ValidityYear_FromTheListIcon_IsChosenSavedAndLogged()
        {
            Stage.StartService();
            int from = Stage.LogLines().Length;
            int chooser = 0;
            Ui.Run(ui =>
            {
                // The handler counts how often the chooser opens, picks index 1 and confirms.
                ui.On<frmCertType>(f => { chooser++; Priv.Get<ComboBox>(f, "cmbYear").SelectedIndex = 1; Priv.Click(f, "BtnOk"); });
                ui.On<frmDocPfx>(f => f.Close());
                ui.On<frmDocCER>(f => f.Close());
                // Row 2004 must not open the chooser and row 2005 must open it once, yet both end
                // with a validity year stored.
                Stage.ClickRow(ui, "2004", "DOC2004");
                Assert.Equal(0, chooser);
                Stage.ClickRow(ui, "2005", "DOC2005");
                Assert.Equal(1, chooser);
                Assert.Empty(ui.Messages);
            });
            // Row 2004 gets 1 without a chooser. For row 2005, index 1 in the chooser stores 2.
            Assert.Equal("1", Stage.Row("2004", "DOC2004").validity_year);
            Assert.Equal("2", Stage.Row("2005", "DOC2005").validity_year);
            Assert.Contains(Stage.LogLines().Skip(from), l => l.Contains("4.2 Your Application Id:2004  is processed to 1 "));
            Assert.Contains(Stage.LogLines().Skip(from), l => l.Contains("4.2 Your Application Id:2005  is processed to 2 "));
        }

        [Fact]
        public void ServiceCalls_RejectedVersionNoReplyOrNoLoginAnswer_ReturnFalseAndLog()
        {
            int from = Stage.LogLines().Length;
            Ui.Run(ui =>
            {
                // The form is never shown, so no start check runs, and its service methods are
                // called directly.
                frmLog login = new frmLog();
                Priv.Set(login, "AppVersion", "0.9.0");
                // The rejected version returns false without a message box. The two messages
                // checked below come only from the stopped service.
                Assert.False((bool)Priv.Call(login, "CheckVersionAPI"));
                Stage.StopService();
                try
                {
                    Assert.False((bool)Priv.Call(login, "CallLoginSubAPI", "2001", "SIG2001"));
                    Assert.False((bool)Priv.Call(login, "CallLoginUserAPI", "officer@ca.local", "Officer@123"));
                }
                finally
                {
                    Stage.StartService();
                }
                Assert.Equal(new[] { NoConnection, NoConnection }, ui.Messages);

                // Replies that are not a login answer are a failed login, not a crash.
                foreach (string body in new[] { "Service busy", "{\"message\":\"later\"}" })
                    using (HttpListener odd = Stage.Replying(body))
                    {
                        // RestURL is pointed at the one-off listener's prefix with Dscbulk
                        // appended, so the call gets the odd body instead of the stage service's
                        // reply. Each listener is disposed after its body.
                        Priv.Set(login, "RestURL", odd.Prefixes.Single() + "Dscbulk");
                        Assert.False((bool)Priv.Call(login, "CallLoginUserAPI", "officer@ca.local", "Officer@123"));
                    }
            });
            string log = string.Join("\n", Stage.LogLines().Skip(from));
            // Each kind of failure leaves its own log line: the rejected version, an empty reply
            // for each of the two logins, and the reply that could not be deserialized.
            Assert.Contains("1.0 Not valid version [API] : False  message :Please install version 1.0.0", log);
            Assert.Contains("1.1 Empty response from PendingDSC API.", log);
            Assert.Contains("1.1 Empty response from login Check API.", log);
            Assert.Contains("1.1 Failed to deserialize login API response.", log);
        }

        /// <summary>
        /// Shows the login window and waits for its start check.
        /// </summary>
        private static frmLog Shown(Ui ui, string version = null)
        {
            frmLog login = new frmLog();
            if (version != null)
                Priv.Set(login, "AppVersion", version);
            Label footer = Priv.Get<Label>(login, "labelComp");
            // The designed footer text is kept before Show. The start check replaces it, so a
            // changed footer means the check has finished, whichever way it ended.
            string designed = footer.Text;
            login.Show();
            ui.Until(() => footer.Text != designed);
            return login;
        }

        private static void Key(frmLog login, Keys key)
        {
            // The form's KeyDown handler is called directly with Control and Shift added to the
            // key, instead of sending real keystrokes.
            Priv.Call(login, "frmLog_KeyDown", login, new KeyEventArgs(Keys.Control | Keys.Shift | key));
        }

        private static DataGridViewRow[] ListRows(Ui ui)
        {
            // The helper waits for the DscMaster host form to open, then reads its list form and
            // returns that form's grid rows.
            ui.Until(() => Application.OpenForms.OfType<DscMaster>().Any());
            frmDSCList list = Priv.Get<frmDSCList>(Application.OpenForms.OfType<DscMaster>().Single(), "objDSCList");
            return Priv.Get<DataGridView>(list, "dataGridDSCList").Rows.Cast<DataGridViewRow>().ToArray();
        }
    }
}
