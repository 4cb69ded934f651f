/*
 * Looks up endpoint data with UDDIHandler_GetUDDIValues, using local registry files as primary and
 * backup registries and a nonexistent file as a registry that cannot answer. The method returns ""
 * with the found instance as XML in its out argument. It returns "Not found. " when nothing
 * matches, and an error with its step trace when neither registry answers.
 */
using System.IO;
using talrenix.dk.Transportlag.TSHandler;
using Xunit;

namespace Transportlag.Tests
{
    // The UDDI handler: the registry files stand in for the UDDI servers.
    public class HandlerUddiTests
    {
        /// <summary>
        /// Document type key passed to the lookups.
        /// </summary>
        private const string InvoiceTypeId = "uddi:bc99bb01-80f9-4f52-89dc-edf7732c56f9";
        private readonly Handler handler = new Handler();
        private readonly string registry = TestData.Path("Registry.xml");
        private readonly string backup = TestData.Path("RegistryBackup.xml");
        /// <summary>
        /// A path with no file behind it, standing for a registry that does not answer.
        /// </summary>
        private readonly string unreachable = TestData.Path("NoRegistryHere.xml");

        [Fact]
        public void GetUDDIValues_FindsTheRegisteredInstance()
        {
            string l_instances;
            // The overload without a key type finds the instance for this EAN number.
            Assert.Equal("", handler.UDDIHandler_GetUDDIValues("5798000000001", InvoiceTypeId, registry, backup, out l_instances));
            Assert.Equal("<Instance><EndPointUri>http://localhost:8083/TSSendController.asmx</EndPointUri>" +
                "<Certificate>CN=Transportlag Test Endpoint + SERIALNUMBER=CVR:12345678-FID:1001, O=Transportlag Test, C=DK</Certificate>" +
                "<ProfileName>OIOXML Elektronisk Regning</ProfileName><Profile>uddi:cd8a1434-ae29-4f6d-a26d-f0f25f2d3da6</Profile></Instance>", l_instances);
        }

        [Fact]
        public void GetUDDIValues_MatchesKeyTypeAndDocumentType()
        {
            string l_instances;
            // A wrong key type or a wrong document type each give "Not found. ", trailing space
            // included, and the out value stays empty.
            Assert.Equal("Not found. ", handler.UDDIHandler_GetUDDIValues("5798000000001", "CVR", InvoiceTypeId, registry, backup, out l_instances));
            Assert.Equal("Not found. ", handler.UDDIHandler_GetUDDIValues("5798000000001", "EAN", "uddi:3bbc9cf0-3c4c-11dc-98be-6976502198bd", registry, backup, out l_instances));
            Assert.Equal("", l_instances);
        }

        [Fact]
        public void GetUDDIValues_FallsBackToTheBackupRegistryAndItsProfile()
        {
            string l_instances;
            // With the primary unreachable, the backup supplies the instance; the ampersand in its
            // certificate subject comes back escaped as &amp;.
            Assert.Equal("", handler.UDDIHandler_GetUDDIValues("5798000000002", "EAN", InvoiceTypeId, unreachable, backup, out l_instances));
            Assert.Equal("<Instance><EndPointUri>http://localhost:8083/Backup.asmx</EndPointUri><Certificate>CN=Backup &amp; Co + SERIALNUMBER=CVR:87654321-FID:2002, O=Backup, C=DK</Certificate>" +
                "<ProfileName>OIOXML Elektronisk Regning</ProfileName><Profile>uddi:cd8a1434-ae29-4f6d-a26d-f0f25f2d3da6</Profile></Instance>", l_instances);
        }

        [Fact]
        public void GetUDDIValues_GivesErrorWhenNoRegistryAnswers()
        {
            string l_instances;
            string l_result = handler.UDDIHandler_GetUDDIValues("5798000000001", InvoiceTypeId, unreachable, unreachable, out l_instances);
            // The trace lists each step reached, ending at the lookup, followed by the exception
            // text.
            Assert.StartsWith("Error. TraceIt: /Prepare UDDI/Set UDDI Config/Set UDDI Parameters/Make UddiLookupClient/Lookup RaspConfigFile = ", l_result);
            Assert.Contains("/Lookup Exception: No registry answered.", l_result);
            Assert.Equal("", l_instances);
        }
    }
}
