// Stand-in for the OIOSI RASP library (dk.gov.oiosi.uddi). A registry is not a UDDI server
// here but a plain XML file at the endpoint URL (file: or http:), laid out as Registry.xml
// beside this file:
//   <Registry><Service>
//     <Identifier keyType="ean">...</Identifier> <EndpointAddress>...</EndpointAddress>
//     <CertificateSubject>...</CertificateSubject> <DocumentType>uddi:...</DocumentType>
//     <ProcessRole name="..." processDefinitionId="uddi:..." />
//   </Service></Registry>
using System;
using System.Collections.Generic;
using System.Xml;
using dk.gov.oiosi.addressing;
using dk.gov.oiosi.security;

namespace dk.gov.oiosi.uddi
{
    public abstract class UddiId
    {
        public abstract string ID { get; }
    }

    public class UddiGuidId : UddiId
    {
        private readonly string id;

        public UddiGuidId(string id, bool hasUddiPrefix)
        {
            this.id = hasUddiPrefix ? id : "uddi:" + id;
        }

        public override string ID
        {
            get { return id; }
        }
    }

    public class UddiConfig
    {
    }

    public class Registry
    {
        public List<string> Endpoints { get; set; }
    }

    public class LookupRegistryFallbackConfig
    {
        public List<Registry> PrioritizedRegistryList { get; set; }
    }

    public class LookupParameters
    {
        public LookupParameters(Identifier identifier, UddiId serviceId, List<EndpointAddressTypeCode> acceptedTransportProtocols)
        {
            Identifier = identifier;
            ServiceId = serviceId;
        }

        public Identifier Identifier { get; private set; }
        public UddiId ServiceId { get; private set; }
    }

    public class ProcessRoleDefinition
    {
        public string Name { get; set; }
        public UddiId ProcessDefinitionId { get; set; }
    }

    public class UddiLookupResponse
    {
        public EndpointAddress EndpointAddress { get; set; }
        public CertificateSubject CertificateSubjectSerialNumber { get; set; }
        public List<ProcessRoleDefinition> ProcessRoles { get; set; }

        public List<ProcessRoleDefinition> Processes
        {
            get { return ProcessRoles; }
        }
    }

    public class RegistryLookupClient
    {
        private readonly LookupRegistryFallbackConfig config;

        public RegistryLookupClient(LookupRegistryFallbackConfig config)
        {
            this.config = config;
        }

        // Reads the registry at the first endpoint that answers, registries and endpoints in the order given.
        public List<UddiLookupResponse> Lookup(LookupParameters parameters)
        {
            string l_failures = "";
            foreach (Registry l_registry in config.PrioritizedRegistryList)
            {
                foreach (string l_endpoint in l_registry.Endpoints)
                {
                    XmlDocument l_registryDocument = new XmlDocument();
                    try
                    {
                        l_registryDocument.Load(l_endpoint);
                    }
                    catch (Exception ex)
                    {
                        l_failures += " " + l_endpoint + ": " + ex.Message;
                        continue;
                    }
                    return Find(l_registryDocument, parameters);
                }
            }
            throw new Exception("No registry answered." + l_failures);
        }

        private static List<UddiLookupResponse> Find(XmlDocument registryDocument, LookupParameters parameters)
        {
            List<UddiLookupResponse> l_responses = new List<UddiLookupResponse>();
            foreach (XmlElement l_service in registryDocument.SelectNodes("/Registry/Service"))
            {
                XmlElement l_identifier = (XmlElement)l_service.SelectSingleNode("Identifier");
                if (l_identifier == null
                    || !string.Equals(l_identifier.GetAttribute("keyType"), parameters.Identifier.KeyType, StringComparison.OrdinalIgnoreCase)
                    || l_identifier.InnerText.Trim() != parameters.Identifier.Value
                    || !TakesDocumentType(l_service, parameters.ServiceId.ID))
                {
                    continue;
                }
                UddiLookupResponse l_response = new UddiLookupResponse();
                l_response.EndpointAddress = new EndpointAddress(l_service.SelectSingleNode("EndpointAddress").InnerText.Trim());
                l_response.CertificateSubjectSerialNumber = new CertificateSubject(l_service.SelectSingleNode("CertificateSubject").InnerText.Trim());
                l_response.ProcessRoles = new List<ProcessRoleDefinition>();
                foreach (XmlElement l_role in l_service.SelectNodes("ProcessRole"))
                {
                    l_response.ProcessRoles.Add(new ProcessRoleDefinition { Name = l_role.GetAttribute("name"), ProcessDefinitionId = new UddiGuidId(l_role.GetAttribute("processDefinitionId"), true) });
                }
                l_responses.Add(l_response);
            }
            return l_responses;
        }

        private static bool TakesDocumentType(XmlElement service, string documentTypeId)
        {
            foreach (XmlNode l_documentType in service.SelectNodes("DocumentType"))
            {
                if (string.Equals(l_documentType.InnerText.Trim(), documentTypeId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
