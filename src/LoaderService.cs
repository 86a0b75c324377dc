using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IxbeVik
{
    /// <summary>
    /// Shows frmProgress over the form given to Initialize while the awaited work runs.
    /// </summary>
    public static class LoaderService
    {
        private static Form owner;

        public static void Initialize(Form form)
        {
            owner = form;
        }

        /// <summary>
        /// Returns the work's result; the progress window closes whether the work ends or throws.
        /// </summary>
        public static async Task<T> RunAsync<T>(Func<Task<T>> work, string statusText)
        {
            frmProgress progress = new frmProgress();
            progress.strStatus = statusText;
            progress.StartPosition = FormStartPosition.CenterParent;
            progress.Show(owner);
            try
            {
                return await work();
            }
            finally
            {
                progress.Close();
            }
        }

        public static Task RunAsync(Func<Task> work, string statusText)
        {
            return RunAsync(async () => { await work(); return true; }, statusText);
        }
    }
}
