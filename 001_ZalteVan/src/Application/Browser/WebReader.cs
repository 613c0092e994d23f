using System.IO;
using System.Net;

namespace ZalteVan.Application.Browser
{
    /// <summary>
    /// Fetches a text page, such as the news; gives an empty text when the page can't be had.
    /// </summary>
    public class WebReader
    {
        private const int TimeoutMilliseconds = 5000;

        public string Read(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Timeout = TimeoutMilliseconds;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException)
            {
                return string.Empty;
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }
    }
}
