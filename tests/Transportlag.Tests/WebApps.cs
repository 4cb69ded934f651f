/*
 * Drives the web apps from tests: WebApps runs start.sh for an app and asserts it exits with zero,
 * and Browser fetches pages with one cookie container, so a session carries across requests.
 * Browser keeps the raw text of the last page; Submit reads that page's inputs, textareas and
 * selects, applies the caller's changes and posts them as multipart form data, so a Get or Submit
 * must come before each Submit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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
            // Set in this process so that start.sh and the apps it starts inherit it.
            TestData.UseNtlmUserFile();
        }

        public void Start(string app)
        {
            ProcessStartInfo l_start = new ProcessStartInfo("bash", Path.Combine(TestData.RepositoryRoot(), "start.sh") + " " + app) { UseShellExecute = false };
            l_start.EnvironmentVariables["TRANSPORTLAG_BUILT"] = "1";
            Process l_process = Process.Start(l_start);
            // Blocks until the script itself exits; a non-zero code fails the test.
            l_process.WaitForExit();
            Assert.Equal(0, l_process.ExitCode);
        }
    }

    public sealed class Browser
    {
        /// <summary>
        /// Shared by every request of this Browser, so cookies from one response go out with later
        /// requests.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        public string ContentType { get; private set; }

        // The last page as sent, for the form of the next Submit.
        public string Raw { get; private set; }

        public byte[] GetBytes(string url, string contentType = null, byte[] body = null)
        {
            HttpWebRequest l_request = (HttpWebRequest)WebRequest.Create(url);
            l_request.CookieContainer = cookies;
            // With a body the request becomes a POST of it under the given content type; without
            // one it stays a GET.
            if (body != null)
            {
                l_request.Method = "POST";
                l_request.ContentType = contentType;
                using (Stream l_stream = l_request.GetRequestStream()) l_stream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse l_response = (HttpWebResponse)l_request.GetResponse())
            using (MemoryStream l_content = new MemoryStream())
            {
                ContentType = l_response.ContentType;
                l_response.GetResponseStream().CopyTo(l_content);
                return l_content.ToArray();
            }
        }

        public string Get(string url, string contentType = null, byte[] body = null)
        {
            Raw = Encoding.UTF8.GetString(GetBytes(url, contentType, body));
            // Raw keeps entities for Submit's parsing; the caller gets decoded text for comparing.
            return WebUtility.HtmlDecode(Raw);
        }

        // Posts the last page's form as a browser does (multipart, the file field fulDocument included), with changes.
        public string Submit(string url, IDictionary<string, string> changes, string fileName = "", string file = "")
        {
            Dictionary<string, string> l_fields = new Dictionary<string, string>();
            foreach (Match l_input in Regex.Matches(Raw, "<input([^>]*)>"))
            {
                string l_type = Attribute(l_input.Value, "type"), l_name = Attribute(l_input.Value, "name");
                // Only hidden and text inputs and checked radios are collected; anything else is
                // posted only when changes name it.
                if (l_type == "hidden" || l_type == "text" || (l_type == "radio" && l_input.Value.Contains("checked")))
                    l_fields[l_name] = Attribute(l_input.Value, "value") ?? "";
            }
            // Leading line breaks and tabs after the opening tag are dropped and entities decoded.
            foreach (Match l_area in Regex.Matches(Raw, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                l_fields[l_area.Groups[1].Value] = WebUtility.HtmlDecode(l_area.Groups[2].Value.TrimStart('\r', '\n', '\t'));
            foreach (Match l_select in Regex.Matches(Raw, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match l_option = Regex.Match(l_select.Groups[2].Value, "<option[^>]*selected[^>]*>");
                // With no selected option the first one counts; an option without a value
                // attribute gives null, which leaves the field out of the post.
                if (!l_option.Success) l_option = Regex.Match(l_select.Groups[2].Value, "<option[^>]*>");
                l_fields[l_select.Groups[1].Value] = Attribute(l_option.Value, "value");
            }
            // Changes replace or add fields, e.g. a page with hidden a=1 and changes {a:2, b:3}
            // posts a=2 and b=3.
            foreach (KeyValuePair<string, string> l_change in changes) l_fields[l_change.Key] = l_change.Value;

            string l_boundary = "----transportlag" + Guid.NewGuid().ToString("N");
            StringBuilder l_body = new StringBuilder();
            foreach (KeyValuePair<string, string> l_field in l_fields.Where(f => f.Value != null))
                l_body.Append("--" + l_boundary + "\r\nContent-Disposition: form-data; name=\"" + l_field.Key + "\"\r\n\r\n" + l_field.Value + "\r\n");
            // The file part is always added, empty when no file is given.
            l_body.Append("--" + l_boundary + "\r\nContent-Disposition: form-data; name=\"fulDocument\"; filename=\"" + fileName + "\"\r\nContent-Type: text/xml\r\n\r\n" + file + "\r\n--" + l_boundary + "--\r\n");
            return Get(url, "multipart/form-data; boundary=" + l_boundary, Encoding.UTF8.GetBytes(l_body.ToString()));
        }

        private static string Attribute(string tag, string name)
        {
            // Only double-quoted values preceded by whitespace match; a missing attribute gives
            // null.
            Match l_match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return l_match.Success ? WebUtility.HtmlDecode(l_match.Groups[1].Value) : null;
        }
    }
}
