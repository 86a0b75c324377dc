/*
 * Presents a dialog where the user picks one of five hardware token types, then loads that token's
 * PKCS#11 driver and checks the token is usable before the dialog closes. BtnSubmit_Click maps the
 * checked radio button to a driver path and a one-letter code, and LoadLibraryForToken loads the
 * driver through the Pkcs11Admin singleton and inspects its first slot. The outcome is left in the
 * public TokenValid field, and the chosen code goes into Program.TokenShortCode. The progress
 * helpers open and close a small frmProgress window around this slow work.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.HighLevelAPI;
using System.Threading;
using Microsoft.Win32;

namespace IxbeVik
{
    public partial class frmChkToken : Form
    {
        /// <summary>
        /// Written only by BtnSubmit_Click; it keeps its default false if the dialog is closed with
        /// BtnClose or no radio button is checked.
        /// </summary>
        public Boolean TokenValid;
        /// <summary>
        /// Holds at most one live progress window; StartProgress makes a new one only when this is
        /// null or disposed.
        /// </summary>
        private frmProgress objfrmShowProgress;

        String[] pkcs11librarypath32 = new String[5];
        String[] pkcs11librarypath64 = new String[5];

        /// <summary>
        /// Both are set by LoadLibraryForToken and then read by SlotExceptions and the free-memory
        /// check, so those must run after a successful load.
        /// </summary>
        private Net.Pkcs11Admin.Pkcs11Library _selectedLibrary = null;
        private Net.Pkcs11Admin.Pkcs11Slot _selectedSlot = null;

        /// <summary>
        /// Used here only for LogError.
        /// </summary>
        private Utility ut = new Utility();

        public frmChkToken()
        {
            InitializeComponent();
            // Overrides the designer, which checks rdoProx, so rdoePass is the default choice.
            // rdoSafeNet and rdoGemalto are hidden in the designer, so clearing them has no
            // visible effect.
            rdoePass.Checked = true;
            rdoProx.Checked = false;
            RdomToken.Checked = false;
            rdoSafeNet.Checked = false;
            rdoGemalto.Checked = false;
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            StartProgress("Loading...");
            Thread.Sleep(50);
            CloseProgress();
            this.Close();
        }

        /// <summary>
        /// Shared Click handler for all five radio buttons. Going through the buttons in a fixed
        /// order, the first checked one is kept and the other four are cleared, so at most one
        /// stays checked.
        /// </summary>
        private void RdoToken_Click(object sender, EventArgs e)
        {
            if (rdoProx.Checked)
            {
                RdomToken.Checked = false;
                rdoePass.Checked = false;
                rdoSafeNet.Checked = false;
                rdoGemalto.Checked = false;
            }
            else if (RdomToken.Checked)
            {
                rdoProx.Checked = false;
                rdoePass.Checked = false;
                rdoSafeNet.Checked = false;
                rdoGemalto.Checked = false;
            }
            else if (rdoePass.Checked)
            {
                rdoProx.Checked = false;
                RdomToken.Checked = false;
                rdoSafeNet.Checked = false;
                rdoGemalto.Checked = false;
            }
            else if (rdoSafeNet.Checked)
            {
                rdoProx.Checked = false;
                RdomToken.Checked = false;
                rdoePass.Checked = false;
                rdoGemalto.Checked = false;
            }
            else if (rdoGemalto.Checked)
            {
                rdoProx.Checked = false;
                RdomToken.Checked = false;
                rdoePass.Checked = false;
                rdoSafeNet.Checked = false;
            }
        }

        /// <summary>
        /// Picks the path array by operating-system bitness and the entry by the checked button.
        /// For example, on a 64-bit system with RdomToken checked, the code becomes "M", the path
        /// is pkcs11librarypath64[1], and TokenValid takes LoadLibraryForToken's result.
        /// </summary>
        private void BtnSubmit_Click(object sender, EventArgs e)
        {
            String strToken = "";

        

            pkcs11librarypath32[0] = @"C:\Windows\System32\SignatureP11.dll";           //Proxkey
            pkcs11librarypath32[1] = @"C:\Windows\System32\CryptoIDA_pkcs11.dll";       //mToken
            pkcs11librarypath32[2] = @"C:\Windows\System32\eps2003csp11v2.dll";         //ePass
            pkcs11librarypath32[3] = @"C:\Windows\System32\InnaITPKCS11Driver.dll";     //SafeNet
            pkcs11librarypath32[4] = @"C:\Windows\System32\eToken.dll";                 //Gemalto
          


            pkcs11librarypath64[0] = @"C:\Windows\SysWOW64\SignatureP11.dll";           //Proxkey
            pkcs11librarypath64[1] = @"C:\Windows\SysWOW64\CryptoIDA_pkcs11.dll";       //mToken
            pkcs11librarypath64[2] = @"C:\Windows\SysWOW64\eps2003csp11v2.dll";         //ePass
            pkcs11librarypath64[3] = @"C:\Windows\SysWOW64\InnaITPKCS11Driver.dll";     //SafeNet
            pkcs11librarypath64[4] = @"C:\Windows\SysWOW64\eToken.dll";                 //Gemalto


            // If no button is checked, none of the branches below runs, and TokenValid and
            // Program.TokenShortCode keep their earlier values.
            Boolean is64BitOS = System.Environment.Is64BitOperatingSystem;
            try
            {
                if (is64BitOS)  //64 Bit Machine
                {
                    if (rdoProx.Checked)
                    {
                        Program.TokenShortCode = "P";
                        strToken = pkcs11librarypath64[0];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (RdomToken.Checked)
                    {
                        Program.TokenShortCode = "M";
                        strToken = pkcs11librarypath64[1];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (rdoePass.Checked)
                    {
                        Program.TokenShortCode = "E";
                        strToken = pkcs11librarypath64[2];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (rdoSafeNet.Checked)
                    {
                        Program.TokenShortCode = "I";
                        strToken = pkcs11librarypath64[3];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (rdoGemalto.Checked)
                    {
                        Program.TokenShortCode = "G";
                        strToken = pkcs11librarypath64[4];
                        TokenValid = LoadLibraryForToken(strToken);
                    }
                }
                else
                {
                    if (rdoProx.Checked)
                    {
                        Program.TokenShortCode = "P";
                        strToken = pkcs11librarypath32[0];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (RdomToken.Checked)
                    {
                        Program.TokenShortCode = "M";
                        strToken = pkcs11librarypath32[1];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (rdoePass.Checked)
                    {
                        Program.TokenShortCode = "E";
                        strToken = pkcs11librarypath32[2];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (rdoSafeNet.Checked)
                    {
                        Program.TokenShortCode = "I";
                        strToken = pkcs11librarypath32[3];
                        TokenValid = LoadLibraryForToken(strToken);
                    }

                    else if (rdoGemalto.Checked)
                    {
                        Program.TokenShortCode = "G";
                        strToken = pkcs11librarypath32[4];
                        TokenValid = LoadLibraryForToken(strToken);
                    }
                }          
            }
            catch (Exception ex)
            {
                // The wrapping exception carries only the inner message, and throwing it skips the
                // Close call below, so the dialog stays open.
                throw new System.Exception("An error has occured: " + ex.Message);
            }
            // The dialog closes after every attempt, whether it succeeded or failed. Callers read
            // TokenValid to learn the outcome.
            this.Close();
        }

        /// <summary>
        /// Returns true only when the driver loads, the first slot reports no slot, token or
        /// session error, and the token has more free public memory than the threshold. Every
        /// failure shows the user a message box before returning false.
        /// </summary>
        private Boolean LoadLibraryForToken(string lbpath)
        {
            Boolean blFlag = false;
            try
            {
                StartProgress("Please Wait...");
                Thread.Sleep(50);
                // Loading replaces the library held by the Pkcs11Admin singleton, which is then
                // read back just below.
                Pkcs11Admin.Instance.LoadLibrary(lbpath, null, null, false, false);
                _selectedLibrary = Pkcs11Admin.Instance.Library;
                // If the library has no slots, FirstOrDefault gives null, and the Reload call
                // throws. That ends in the catch block and shows the driver-not-found message.
                _selectedSlot = _selectedLibrary.Slots.FirstOrDefault();
                _selectedSlot.Reload();

                // An empty string from SlotExceptions means all three info reads succeeded.
                String strErrMessage = SlotExceptions();
                if (String.IsNullOrEmpty(strErrMessage))
                {
                    blFlag = true;
                }
                else
                {
                    blFlag = false;
                }

                CloseProgress();

            }
            catch (Exception ex)
            {
                CloseProgress();
                // A load or slot failure of any kind reaches this catch, so the log and the
                // message name the driver even when the cause was something else.
                ut.LogError("Token Library not found.  Please make sure that Token driver/version.");

                MessageBox.Show("Dear " + Program.APPNo + ",\r\n" +
                                    "Token driver not found.  Please make sure that Token driver/version.", " TOKEN DRIVER INFORMATION ",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                blFlag = false;
                // The message is shown once; the check below would show it again.
                return blFlag;
            }

            // A slot, token or session error reaches here as a false flag and shows the same
            // driver message as the catch block.
            if (!blFlag)
            {
                blFlag = false;
                MessageBox.Show("Dear " + Program.APPNo + ",\r\n" +
                                  "Token driver not found.  Please make sure that Token driver/version.", " TOKEN DRIVER INFORMATION ",
                           MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                // Threshold in bytes of free public memory. For example, with 6000 free, CertType
                // "signature" (compared case-insensitively) uses 5000 and passes, while any other
                // CertType uses 8000 and fails, because 6000 <= 8000.
                ulong tokenSize = 8000;

                if (Program.CertType.ToUpper() == "ENCRYPTION" || Program.CertType.ToUpper() == "SIGNATURE")
                {
                    tokenSize = 5000;
                }
                if (_selectedSlot.TokenInfo.FreePublicMemory <= tokenSize)
                {
                    ut.LogError("Token memory full, Kindly use another Token. Memory= " + _selectedSlot.TokenInfo.FreePublicMemory.ToString());
                    MessageBox.Show("Dear " + Program.emaiid + ",\r\n" +
                                    "Token memory full, Kindly use another Token.", " Information ",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    blFlag = false;
                }
            }
            return blFlag;
        }

        /// <summary>
        /// Reports the message of the first info exception found, checked in the order slot, token,
        /// session. It returns an empty string when none is set, and it also returns a message if
        /// reading them throws.
        /// </summary>
        private String SlotExceptions()
        {

            String returnValue = "";
            try
            {
                if (_selectedSlot.SlotInfoException != null)
                    returnValue = _selectedSlot.SlotInfoException.Message;
                else if (_selectedSlot.TokenInfoException != null)
                    returnValue = _selectedSlot.TokenInfoException.Message;
                else if (_selectedSlot.SessionInfoException != null)
                    returnValue = _selectedSlot.SessionInfoException.Message;
            }
            catch (Exception ex)
            {
                returnValue = ex.Message ?? "";
            }

            return returnValue;
        }

        /// <summary>
        /// If a progress window is already open, this call does nothing, so that window keeps its
        /// old status text.
        /// </summary>
        private void StartProgress(String strStatusText)
        {
            if (objfrmShowProgress == null || objfrmShowProgress.IsDisposed)
            {
                objfrmShowProgress = new frmProgress();
                objfrmShowProgress.strStatus = strStatusText;
                objfrmShowProgress.StartPosition = FormStartPosition.CenterParent;
                objfrmShowProgress.Show(this);
            }
        }

        /// <summary>
        /// Close is marshalled through Invoke onto the progress form's own thread. Any exception,
        /// for example one from an already-closed or null form, is swallowed.
        /// </summary>
        private void CloseProgress()
        {
            System.Threading.Thread.Sleep(50);
            try
            {
                objfrmShowProgress.Invoke(new Action(objfrmShowProgress.Close));
            }
            catch { }
        }

        /// <summary>
        /// When called on the UI thread, this starts a foreground thread that calls the method
        /// again. On that thread InvokeRequired is true, so the progress form is shown modally
        /// there, and any failure to show it is ignored.
        /// </summary>
        private void ShowProgress()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    try
                    {
                        objfrmShowProgress.ShowDialog();
                    }
                    catch (Exception ignored) { }
                }
                else
                {
                    Thread obj = new Thread(new ThreadStart(ShowProgress));
                    obj.IsBackground = false;
                    obj.Start();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
