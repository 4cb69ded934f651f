/*
 * Shared helpers that locate files beside the test assembly and in the repository, pick a free
 * loopback port, point child processes at the NTLM user file, and parse XML text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;

// One test at a time: the tests share the servers they start.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Transportlag.Tests
{
    static class TestData
    {
        public static string Path(string name)
        {
            // CodeBase is the assembly's file URI; LocalPath turns it into a path whose Data
            // folder holds the test files.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath), "Data", name);
        }

        public static string RepositoryRoot()
        {
            // Starts at the Data folder and climbs one parent at a time until one holds
            // Transportlag.sln.
            string l_folder = Path("");
            while (!File.Exists(System.IO.Path.Combine(l_folder, "Transportlag.sln"))) l_folder = System.IO.Path.GetDirectoryName(l_folder);
            return l_folder;
        }

        // A port nothing listens on now.
        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port; stopping at once frees it for the
            // caller to bind.
            TcpListener l_free = new TcpListener(IPAddress.Loopback, 0);
            l_free.Start();
            int l_port = ((IPEndPoint)l_free.LocalEndpoint).Port;
            l_free.Stop();
            return l_port;
        }

        // Handler's SSPI logins need the NTLM user file (gss-ntlmssp).
        public static void UseNtlmUserFile()
        {
            Environment.SetEnvironmentVariable("NTLM_USER_FILE", System.IO.Path.Combine(RepositoryRoot(), "stubs", "SqlServer", "ntlm_user_file"));
        }

        public static XmlDocument Xml(string text)
        {
            XmlDocument l_doc = new XmlDocument();
            l_doc.LoadXml(text);
            return l_doc;
        }
    }
}
