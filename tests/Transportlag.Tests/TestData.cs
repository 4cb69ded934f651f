using System;
using System.IO;
using System.Xml;

namespace Transportlag.Tests
{
    static class TestData
    {
        public static string Path(string name)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath), "Data", name);
        }

        public static XmlDocument Xml(string text)
        {
            XmlDocument l_doc = new XmlDocument();
            l_doc.LoadXml(text);
            return l_doc;
        }
    }
}
