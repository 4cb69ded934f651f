using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace Transportlag.Tests
{
    // Starts the web apps with the README's ./start.sh (already built) and fetches pages as a browser would.
    public sealed class WebApps
    {
        public WebApps()
        {
            Environment.SetEnvironmentVariable("NTLM_USER_FILE", Path.Combine(TestData.RepositoryRoot(), "stubs", "SqlServer", "ntlm_user_file"));
        }

        public void Start(string app)
        {
            ProcessStartInfo l_start = new ProcessStartInfo("bash", Path.Combine(TestData.RepositoryRoot(), "start.sh") + " " + app) { UseShellExecute = false };
            l_start.EnvironmentVariables["TRANSPORTLAG_BUILT"] = "1";
            Process l_process = Process.Start(l_start);
            l_process.WaitForExit();
            Assert.Equal(0, l_process.ExitCode);
        }
    }

    public sealed class Browser
    {
        private readonly CookieContainer cookies = new CookieContainer();

        public string ContentType { get; private set; }

        public byte[] GetBytes(string url, string form = null)
        {
            HttpWebRequest l_request = (HttpWebRequest)WebRequest.Create(url);
            l_request.CookieContainer = cookies;
            if (form != null)
            {
                l_request.Method = "POST";
                l_request.ContentType = "application/x-www-form-urlencoded";
                byte[] l_body = Encoding.UTF8.GetBytes(form);
                using (Stream l_stream = l_request.GetRequestStream()) l_stream.Write(l_body, 0, l_body.Length);
            }
            using (HttpWebResponse l_response = (HttpWebResponse)l_request.GetResponse())
            using (MemoryStream l_content = new MemoryStream())
            {
                ContentType = l_response.ContentType;
                l_response.GetResponseStream().CopyTo(l_content);
                return l_content.ToArray();
            }
        }

        public string Get(string url, string form = null)
        {
            return WebUtility.HtmlDecode(Encoding.UTF8.GetString(GetBytes(url, form)));
        }
    }
}
