using System.Net;
using System.Text;

namespace ZalteVan.DORVADEX.TCP
{
    /// <summary>
    /// Need external IP address for server.
    /// </summary>
    public class ExternalIp
    {
        /// <summary>
        /// Gets external IP addess and needs internet. Class is publicly available for testing.
        /// </summary>
        public static IPAddress GetExternalIp()
        {
            string uriToString = "http://www.whatismyip.com/automation/n09230945.asp";
            WebClient w = new WebClient();
            UTF8Encoding utf = new UTF8Encoding();
            string ipString = "";
            try
            {
                ipString = utf.GetString(w.DownloadData(uriToString));
            }
            catch (WebException)
            {
                return null;
            }
            finally
            {
                w.Dispose();
            }
            IPAddress ip;
            if (!IPAddress.TryParse(ipString.Trim(), out ip))
            {
                return null;
            }
            return ip;
        }

    }
}
