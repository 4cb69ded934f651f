// Stand-in for the OIOSI RASP library (dk.gov.oiosi.configuration): the RASP configuration
// file, named by the app setting RaspConfigurationFile (relative to the application folder), and
// the sections read from it.
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace dk.gov.oiosi.configuration
{
    public static class ConfigurationHandler
    {
        public static string ConfigFilePath
        {
            get
            {
                string l_file = ConfigurationManager.AppSettings["RaspConfigurationFile"];
                return l_file == null ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, l_file);
            }
        }

        // Reads the element named after T from the configuration file.
        public static T GetConfigurationSection<T>()
        {
            XmlDocument l_config = new XmlDocument();
            l_config.Load(ConfigFilePath);
            XmlNode l_section = l_config.DocumentElement.SelectSingleNode("//*[local-name()='" + typeof(T).Name + "']");
            if (l_section == null)
            {
                throw new ConfigurationErrorsException("Section " + typeof(T).Name + " is not in " + ConfigFilePath);
            }
            return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(l_section.LocalName) { Namespace = l_section.NamespaceURI }).Deserialize(new XmlNodeReader(l_section));
        }
    }
}
