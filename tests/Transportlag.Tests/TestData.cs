using System;
using System.IO;
using System.Xml;

// One test at a time: the tests share the servers they start.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Transportlag.Tests
{
    static class TestData
    {
        public static string Path(string name)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath), "Data", name);
        }

        public static string RepositoryRoot()
        {
            string l_folder = Path("");
            while (!File.Exists(System.IO.Path.Combine(l_folder, "Transportlag.sln"))) l_folder = System.IO.Path.GetDirectoryName(l_folder);
            return l_folder;
        }

        public static XmlDocument Xml(string text)
        {
            XmlDocument l_doc = new XmlDocument();
            l_doc.LoadXml(text);
            return l_doc;
        }
    }
}
