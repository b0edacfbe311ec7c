// Stand-in for Branelor.Tools (the maker's library, not served): UrlHelper, checks that a web address answers and opens it in the browser.
using System;
using System.Diagnostics;
using System.Net;

namespace Branelor.Tools
{
    public static class UrlHelper
    {
        /// <summary>Asks the server for the address (HEAD); OK when it answers with a success status.</summary>
        public static ResultTuple CheckUrlExists(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode < 400
                        ? ResultTuple.CreateOkTuple()
                        : ResultTuple.CreateFailTuple($"{url}: {(int)response.StatusCode} {response.StatusDescription}");
                }
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple($"{url}: {ex.Message}");
            }
        }

        /// <summary>Hands the address to the system's default browser.</summary>
        public static void OpenUrlInBrowser(string url)
        {
            Process.Start(url);
        }
    }
}
