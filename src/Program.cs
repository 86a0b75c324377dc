/*
 * Starts the app: enables visual styles, passes false to select GDI text rendering, then runs
 * frmLog as the main form on a single-threaded apartment thread until it closes.
 */
using System;
using System.Windows.Forms;
using IxbeVik.Models;

namespace IxbeVik
{
    /// <summary>
    /// Starts the login window and holds the values the windows share.
    /// </summary>
    public static class Program
    {
        public static string APPNo = "";
        public static string ChCode = "";
        public static string UsageType = "";
        public static string CertType = "";
        public static string certClass = "";
        public static string CertYear = "";
        public static string[] years;
        public static string DSCDwnStatus = "";
        public static string P12DwnStatus = "";
        public static string TokenShortCode = "";
        public static string UserName = "";
        public static string UserType = "";
        public static string loginid = "";
        public static string sessionid = "";
        public static string rndno = "";
        public static string emaiid = "";
        /// <summary>
        /// EncryptionCert sets this to null after a successful download or token import.
        /// </summary>
        public static dtoDSCList dtoDSCRow;
        public static AppVersionResult VerResult = new AppVersionResult();
        /// <summary>
        /// Read by EncryptionCert: true saves the certificate to the local system, false imports it
        /// to a token.
        /// </summary>
        public static bool P12InSys;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmLog());
        }
    }
}
