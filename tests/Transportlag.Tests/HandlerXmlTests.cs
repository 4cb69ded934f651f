/*
 * Checks Handler's XML helpers on small inline documents: value lookup by qualified-name paths,
 * SOAP header reading, schema and schematron validation, and text escaping. Lookups return the
 * value found or "". Validators return "" when valid or a numbered list when not. On failure the
 * helpers return a string starting "Error. TSHandler.Handler." and the method name, so the tests
 * compare strings rather than catch exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using talrenix.dk.Transportlag.TSHandler;
using Xunit;

namespace Transportlag.Tests
{
    // The XML and string handlers.
    public class HandlerXmlTests
    {
        private readonly Handler handler = new Handler();

        /// <summary>
        /// The root binds the inv, cbc and cac prefixes, so the paths below can name elements by
        /// those qualified names.
        /// </summary>
        private const string Invoice =
            "<inv:Invoice xmlns:inv='urn:oasis:names:specification:ubl:schema:xsd:Invoice-2' xmlns:cbc='urn:cbc' xmlns:cac='urn:cac'>" +
            "<cbc:ID>INV-1</cbc:ID><cac:AccountingSupplierParty><cac:Party><cbc:EndpointID>5798000000001</cbc:EndpointID></cac:Party></cac:AccountingSupplierParty>" +
            "</inv:Invoice>";

        [Fact]
        public void GetInfo_ReadsNodesRootNamespaceAndPrefixOfADocument()
        {
            XmlDocument l_doc = TestData.Xml(Invoice);

            // Node takes a slash path of qualified names and returns the text of the match.
            Assert.Equal("INV-1", handler.XMLHandler_GetInfo(l_doc, "Node", "cbc:ID"));
            Assert.Equal("5798000000001", handler.XMLHandler_GetInfo(l_doc, "Node", "cac:AccountingSupplierParty/cac:Party/cbc:EndpointID"));
            // ChildNode finds cac:Party and reads its child, EndpointID.
            Assert.Equal("5798000000001", handler.XMLHandler_GetInfo(l_doc, "ChildNode", "cac:Party"));
            // root gives the local name without prefix, namespace the root's URI, prefix its
            // prefix.
            Assert.Equal("Invoice", handler.XMLHandler_GetInfo(l_doc, "root", ""));
            Assert.Equal("urn:oasis:names:specification:ubl:schema:xsd:Invoice-2", handler.XMLHandler_GetInfo(l_doc, "namespace", ""));
            Assert.Equal("inv", handler.XMLHandler_GetInfo(l_doc, "prefix", ""));
            // A missing node gives "" from GetInfo and null from GetNode.
            Assert.Equal("", handler.XMLHandler_GetInfo(l_doc, "Node", "cbc:Missing"));
            Assert.Equal("cbc:EndpointID", handler.XMLHandler_GetNode(l_doc, "ChildNode", "cac:Party").Name);
            Assert.Null(handler.XMLHandler_GetNode(l_doc, "Node", "cbc:Missing"));
            // Each step becomes a name() test, so steps match by qualified name without a
            // namespace manager, and the leading // lets the first step sit at any depth.
            Assert.Equal("//*[name()='a']/*[name()='b']", handler.BuildXPath("a/b"));
        }

        [Fact]
        public void GetInfo_OnANodeReadsFromThatNode()
        {
            // The root's last child is AccountingSupplierParty and its first child is Party.
            XmlNode l_party = TestData.Xml(Invoice).DocumentElement.LastChild.FirstChild;

            // On a node the path is relative to that node, and root and namespace describe the
            // node itself.
            Assert.Equal("5798000000001", handler.XMLHandler_GetInfo(l_party, "Node", "cbc:EndpointID"));
            Assert.Equal("Party", handler.XMLHandler_GetInfo(l_party, "root", ""));
            Assert.Equal("urn:cac", handler.XMLHandler_GetInfo(l_party, "namespace", ""));
        }

        [Fact]
        public void GetInfo_GivesErrorForUnknownTypeAndADocumentThatDidNotLoad()
        {
            XmlDocument l_doc = TestData.Xml(Invoice);

            Assert.Equal("Error. TSHandler.Handler.XMLHandler_GetInfo: Unknown type parameter: value", handler.XMLHandler_GetInfo(l_doc, "value", ""));
            // prefix is accepted for a document but not for a node, which gets the unknown-type
            // error.
            Assert.Equal("Error. TSHandler.Handler.XMLHandler_GetInfo: Unknown type parameter: prefix", handler.XMLHandler_GetInfo(l_doc.DocumentElement, "prefix", ""));
            // An empty XmlDocument has no root, so the lookup throws and the exception text is
            // returned after the type.
            Assert.StartsWith("Error. TSHandler.Handler.XMLHandler_GetInfo: type=root. Exception=", handler.XMLHandler_GetInfo(new XmlDocument(), "root", ""));
        }

        [Fact]
        public void GetHeaderInfo_ReadsIdentifiersFromTheSoapHeader()
        {
            XmlDocument l_envelope = TestData.Xml(
                "<?xml version='1.0' encoding='utf-8'?><s:Envelope xmlns:s='http://www.w3.org/2003/05/soap-envelope' xmlns:h='http://rep.oio.dk/oiosi.ehandel.gov.dk/xml/schemas/2007/09/01/'>" +
                "<s:Header><h:SenderPartyIdentifier>5798000000001</h:SenderPartyIdentifier><h:ReceiverPartyIdentifier>5798000000002</h:ReceiverPartyIdentifier>" +
                "<h:MessageIdentifier>track-1</h:MessageIdentifier></s:Header><s:Body /></s:Envelope>");

            string l_from, l_to, l_id;
            // Sender, receiver and message identifiers are read from the SOAP header elements in
            // the h namespace.
            Assert.Equal("", handler.XMLHandler_GetHeaderInfo(l_envelope, out l_from, out l_to, out l_id));
            Assert.Equal(new[] { "5798000000001", "5798000000002", "track-1" }, new[] { l_from, l_to, l_id });

            // An empty document gives the error string instead of identifiers.
            Assert.StartsWith("Error. TSHandler.Handler.XMLHandler_GetHeaderInfo:", handler.XMLHandler_GetHeaderInfo(new XmlDocument(), out l_from, out l_to, out l_id));
        }

        [Fact]
        public void SchemaValidate_ListsSchemaErrors()
        {
            string l_xsd = TestData.Path("Order.xsd");

            // Valid XML returns ""; invalid XML gives the heading and then errors numbered from 1)
            // on their own lines.
            Assert.Equal("", handler.XMLHandler_SchemaValidate(TestData.Xml("<Order xmlns='urn:transportlag:test'><ID>A1</ID><Quantity>2</Quantity></Order>"), l_xsd));
            string l_result = handler.XMLHandler_SchemaValidate(TestData.Xml("<Order xmlns='urn:transportlag:test'><ID>A1</ID><Quantity>two</Quantity></Order>"), l_xsd);
            Assert.StartsWith("Schema Errors:" + Environment.NewLine + "1) ", l_result);
            Assert.Contains("Quantity", l_result);
            // A schema file that cannot be read is reported as an error, not as a schema error
            // list.
            Assert.StartsWith("Error. TSHandler.Handler.XMLHandler_SchemaValidate:", handler.XMLHandler_SchemaValidate(TestData.Xml("<Order xmlns='urn:transportlag:test' />"), TestData.Path("Missing.xsd")));
        }

        [Fact]
        public void SchematronValidate_ListsErrorsAndSkipsWarnings()
        {
            string l_schematron = TestData.Path("OrderSchematron.xslt");

            Assert.Equal("", handler.XMLHandler_SchematronValidate(TestData.Xml("<Order xmlns='urn:transportlag:test'><ID>A12</ID><Quantity>2</Quantity></Order>"), l_schematron));
            // Only errors are listed, numbered in the order reported, each line ending in a
            // newline; warnings are left out.
            Assert.Equal("Schematron Errors:" + Environment.NewLine + "1) Quantity must be positive" + Environment.NewLine + "2) ID is too short" + Environment.NewLine,
                handler.XMLHandler_SchematronValidate(TestData.Xml("<Order xmlns='urn:transportlag:test'><ID>A</ID><Quantity>0</Quantity></Order>"), l_schematron));
            // The trace shows the failure came at loading the stylesheet, before any document was
            // checked.
            Assert.StartsWith("Error. TSHandler.Handler.XMLHandler_SchematronValidate: TraceIt=Load CompiledTransform ", handler.XMLHandler_SchematronValidate(new XmlDocument(), TestData.Path("Missing.xslt")));
        }

        [Fact]
        public void TextConversions_EscapeAndKeepLatin1()
        {
            // All five XML special characters are escaped; MakeXmlText gives the same result for
            // this input.
            Assert.Equal("&lt;a b=&quot;1&quot;&gt;&amp;&apos;", handler.ReplaceXmlEntityReferences("<a b=\"1\">&'"));
            Assert.Equal("&lt;a b=&quot;1&quot;&gt;&amp;&apos;", handler.MakeXmlText("<a b=\"1\">&'"));
            // Latin-1 characters pass through, while the euro sign, outside Latin-1, becomes ?.
            Assert.Equal("Blåbærgrød ?", handler.ToUTF8String("Blåbærgrød €"));
        }
    }
}
