using System;

namespace IxbeVik
{
    public static class ApiManager
    {
        /// <summary>
        /// Posts the JSON and returns the reply. A failure is logged under the caller's tag and
        /// passed on.
        /// </summary>
        public static string Post(string url, string jsonContent, string tag)
        {
            try
            {
                return frmDSCList.POST(url, jsonContent);
            }
            catch (Exception ex)
            {
                new Utility().LogError(tag + " : " + ex.Message);
                throw;
            }
        }
    }
}
