using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using IxbeVik;
using IxbeVik.Models;
using Xunit;

namespace IxbeVik.Tests
{
    /// <summary>
    /// What the tests run against: the stand-in service on the RestURL port and the SoftHSM
    /// token that tests/run-tests.sh points SOFTHSM2_CONF and LD_LIBRARY_PATH at.
    /// </summary>
    public static class Stage
    {
        public static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
        public static readonly string Work = Environment.GetEnvironmentVariable("IXBEVIK_TEST_WORK") ?? Path.Combine(Path.GetTempPath(), "ixbevik-tests");
        public static readonly string RestURL = ConfigurationManager.AppSettings["RestURL"];
        public static string ServiceDir;
        private static Process service;
        private static int runs;

        /// <summary>
        /// Starts a fresh service: the seeded rows, no reports yet.
        /// </summary>
        public static void StartService()
        {
            StopService();
            ServiceDir = Path.Combine(Work, "ca" + (++runs));
            string port = new Uri(RestURL).Port.ToString();
            service = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Top, "stubs", "CaService", "bin", "Debug", "net48", "CaService.exe") + "\" " + port + " \"" + ServiceDir + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            service.ErrorDataReceived += (s, e) => { };
            service.BeginErrorReadLine();
            string line;
            while ((line = service.StandardOutput.ReadLine()) != null && !line.StartsWith("listening")) { }
        }

        public static void StopService()
        {
            if (service != null && !service.HasExited)
            {
                service.Kill();
                service.WaitForExit();
            }
            service = null;
        }

        /// <summary>
        /// A new empty token with this user PIN, unloaded from the process.
        /// </summary>
        public static void FreshToken(string pin = "12345678")
        {
            Process make = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Top, "stubs", "token", "make-token.sh") + "\" \"" + Path.Combine(Work, "token") + "\" " + pin) { UseShellExecute = false, RedirectStandardOutput = true });
            make.StandardOutput.ReadToEnd();
            make.WaitForExit();
            Assert.Equal(0, make.ExitCode);
        }

        /// <summary>
        /// The reports the service recorded, one JSON object a line.
        /// </summary>
        public static List<Dictionary<string, object>> Reports()
        {
            string file = Path.Combine(ServiceDir, "reports.jsonl");
            if (!File.Exists(file))
                return new List<Dictionary<string, object>>();
            return File.ReadAllLines(file).Select(l => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(l)).ToList();
        }

        /// <summary>
        /// The applicant's row as the service lists it now.
        /// </summary>
        public static DSCList Row(string applicationId, string challengeCode)
        {
            return Login(applicationId, challengeCode)._LstDSCList.Single();
        }

        public static dtoDSCList Login(string applicationId, string challengeCode)
        {
            string json = new JavaScriptSerializer().Serialize(new frmLog.SubLogin() { application_id = applicationId, challange_code = challengeCode });
            return new JavaScriptSerializer().Deserialize<dtoDSCList>(frmDSCList.POST(RestURL + "/Dscbulk/getSubscriberPendingDSC", json));
        }

        /// <summary>
        /// A service on a free loopback port that answers every request with this body; its
        /// address is the listener's only prefix.
        /// </summary>
        public static HttpListener Replying(string body)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext call;
                    try
                    {
                        call = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    byte[] reply = Encoding.UTF8.GetBytes(body);
                    call.Response.OutputStream.Write(reply, 0, reply.Length);
                    call.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Work, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// The subscriber's list as the login leaves it, with the first row's download icon
        /// clicked. The list's download window is disposed with the test's windows.
        /// </summary>
        public static frmDSCList ClickRow(Ui ui, string applicationId, string challengeCode)
        {
            Program.UserType = "S";
            Program.dtoDSCRow = Login(applicationId, challengeCode);
            frmDSCList list = new frmDSCList();
            list.Show();
            ui.Seen.Add(Priv.Get<Mainfrm>(list, "mndfrm"));
            Priv.Call(list, "dataGridDSCList_CellClick", list, new DataGridViewCellEventArgs(0, 0));
            return list;
        }

        /// <summary>
        /// Fills the folder and the password boxes that frmDocPfx and frmP12Pwd share, and submits.
        /// </summary>
        public static void SubmitPassword(Form form, string folder, string password, string confirm)
        {
            Priv.Type(form, "txtPFXPath", folder);
            Priv.Type(form, "txtNewPFX", password);
            Priv.Type(form, "txtConfirmPFX", confirm);
            Priv.Click(form, "BtnOtp");
        }

        public static string[] LogLines()
        {
            return File.Exists(Utility.LogFile) ? File.ReadAllLines(Utility.LogFile) : new string[0];
        }

        /// <summary>
        /// Sets the shared values the list sets when a row is clicked.
        /// </summary>
        public static void SelectRow(string applicationId, string challengeCode, string certType, string dscStatus, string tokenShortCode)
        {
            Program.APPNo = applicationId;
            Program.ChCode = challengeCode;
            Program.CertType = certType;
            Program.DSCDwnStatus = dscStatus;
            Program.TokenShortCode = tokenShortCode;
            Program.CertYear = "1";
        }
    }

    [CollectionDefinition("stage")]
    public class StageCollection : ICollectionFixture<StageFixture>
    {
    }

    public class StageFixture : IDisposable
    {
        public StageFixture()
        {
            Stage.StartService();
        }

        public void Dispose()
        {
            Stage.StopService();
        }
    }

    /// <summary>
    /// Runs a test body on its own UI thread and answers the windows the program opens: each
    /// message box is kept in Messages and answered, each other window goes to its handler.
    /// </summary>
    public sealed class Ui
    {
        public readonly List<string> Messages = new List<string>();
        public Func<string, string> Answer = text => "OK";
        private readonly Dictionary<Type, Action<Form>> handlers = new Dictionary<Type, Action<Form>>();
        private readonly HashSet<Form> handled = new HashSet<Form>();
        public readonly HashSet<Form> Seen = new HashSet<Form>();

        public static void Run(Action<Ui> body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                // Mono's context posts awaits through one static control made on the first UI
                // thread of the process: it is moved to this thread.
                Control poster = new Control();
                poster.CreateControl();
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, poster);
                Ui ui = new Ui();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 100 };
                timer.Tick += (s, e) => ui.Drive();
                timer.Start();
                try
                {
                    body(ui);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                timer.Stop();
                // Mono fails the whole run when a window with an owner is finalized late.
                foreach (Form form in Application.OpenForms.Cast<Form>().Concat(ui.Seen).ToList())
                    form.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "the UI thread did not finish");
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Handles every showing of a window of this type.
        /// </summary>
        public void On<T>(Action<T> handler) where T : Form
        {
            handlers[typeof(T)] = form => handler((T)form);
        }

        /// <summary>
        /// Pumps the UI thread until the condition holds.
        /// </summary>
        public void Until(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private void Drive()
        {
            handled.RemoveWhere(f => f.IsDisposed || !f.Visible);
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                Seen.Add(form);
                if (!form.Visible || handled.Contains(form))
                    continue;
                if (form.GetType().Name == "MessageBoxForm")
                {
                    handled.Add(form);
                    string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    Messages.Add(text);
                    string answer = Answer(text);
                    form.Controls.OfType<Button>().First(b => b.Text == answer).PerformClick();
                }
                else if (handlers.ContainsKey(form.GetType()))
                {
                    handled.Add(form);
                    Form shown = form;
                    shown.BeginInvoke(new Action(() => handlers[shown.GetType()](shown)));
                }
            }
        }
    }

    /// <summary>
    /// Reaches the windows' private members the way the designer wires them.
    /// </summary>
    public static class Priv
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            FieldInfo field = type.GetField(name, All);
            return (T)(field != null ? field.GetValue(instance) : type.GetProperty(name, All).GetValue(instance));
        }

        public static void Set(object target, string name, object value)
        {
            Type type = target as Type ?? target.GetType();
            type.GetField(name, All).SetValue(target is Type ? null : target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo method = type.GetMethods(All).Single(m => m.Name == name && m.GetParameters().Length == args.Length
                && m.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok));
            try
            {
                return method.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static void Type(Form form, string textBox, string text)
        {
            Get<TextBox>(form, textBox).Text = text;
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }
    }
}
