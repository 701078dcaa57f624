using System;
using System.Net;

namespace ObdaDor.Agent.BL
{
    public static class AgentUtils
    {
        /// <summary>
        /// Requests the url. Returns an empty string when it answers with success, otherwise the
        /// error.
        /// </summary>
        public static string CheckHttpRequest(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadString(url);
                }
                return string.Empty;
            }
            catch (WebException ex)
            {
                return "Error: " + url + " - " + ex.Message;
            }
        }
    }
}
