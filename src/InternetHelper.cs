using System.Configuration;
using System.Net;
using System.Threading.Tasks;

namespace IxbeVik
{
    public static class InternetHelper
    {
        /// <summary>
        /// True when the configured service answers at all, even with an HTTP error status.
        /// </summary>
        public static Task<bool> CheckInternet()
        {
            return Task.Run(() =>
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["RestURL"]);
                    request.Timeout = 10000;
                    using (request.GetResponse())
                        return true;
                }
                catch (WebException ex)
                {
                    return ex.Response != null;
                }
            });
        }
    }
}
