/*
 * Wraps XML inspection, XSD and XSLT-based rule validation, app-settings lookup, file writing, SQL
 * Server reads and writes, registry lookups through the dk.gov.oiosi libraries, and error-message
 * formatting in one class. Almost every public method reports its outcome as a string: empty on
 * success, otherwise text starting "Error." or another status word, while data comes back through
 * out parameters. The SQL methods build a statement and pass it, with parameters made by SqlParam
 * and table names passed through EscapeIdentifier, to the private SqlSelect or SqlRun helpers,
 * which open and close their own connection per call. Schema validation shares the two event
 * fields with its callback, and the array-parameter SqlSelect reads the flag set by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Principal;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Configuration;
using System.IO;
using dk.gov.oiosi.addressing;
using dk.gov.oiosi.uddi;
using dk.gov.oiosi.configuration;


namespace talrenix.dk.Transportlag.TSHandler
{
    public class Handler
    {
        /// <summary>
        /// Filled by SchemaValidationEventHandler and reset at the start of each
        /// XMLHandler_SchemaValidate call, so it only holds messages from the latest validation run
        /// on this instance.
        /// </summary>
        string eventMessage = "";        
        /// <summary>
        /// Running number of validation events in the current run; it is used to number each
        /// message, e.g. "1) ", "2) ".
        /// </summary>
        int eventCount;

        /// <summary>
        /// Copied into SqlDataAdapter.ReturnProviderSpecificTypes, but only by the SqlSelect
        /// overload that takes name and value arrays, so it affects just the stored procedure call
        /// that passes parameters.
        /// </summary>
        private bool g_returnProviderSpecifikTypes;

        /// <summary>
        /// The flag chooses whether filled DataTables hold SqlTypes values (true) or plain CLR
        /// values (false) for that one SqlSelect path.
        /// </summary>
        public Handler(bool p_returnProviderSpecifikTypes)
        {
            g_returnProviderSpecifikTypes = p_returnProviderSpecifikTypes;
        }
        /// <summary>
        /// Leaves provider-specific types off, so filled tables hold ordinary CLR types.
        /// </summary>
        public Handler()
        {
            g_returnProviderSpecifikTypes = false;
        }


        // XML HANDLER **********************************************************************************************************
        public string XMLHandler_GetInfo(XmlDocument theDocument, string type, string xPath)
        {
            // Every branch and the catch write this, so the caller always gets a string: a value,
            // an empty string when nothing matched, or an "Error." text.
            string l_ReturnData = "";
            try
            {
                // The type selector is case-insensitive; a null type makes ToLower throw, which
                // the catch turns into an error string whose "type=" part is empty, because
                // concatenating null gives "".
                switch (type.ToLower())
                {
                    // BuildXPath turns a slash-separated list of names into a name()-based path,
                    // so "Header/ID" matches elements by their qualified names and returns the
                    // first match's InnerText, or "" when none exists.
                    case "node":
                        XmlNode l_node = theDocument.DocumentElement.SelectSingleNode(BuildXPath(xPath));
                        if (l_node != null)
                        {
                            l_ReturnData = l_node.InnerText;
                        }
                        break;
                    // Returns the InnerText of the matched node's first child, which can be an
                    // element or a text node; e.g. for <A><B>x</B></A> and xPath "A" the first
                    // child is B and the result is "x".
                    case "childnode":
                        XmlNode l_node1 = theDocument.DocumentElement.SelectSingleNode(BuildXPath(xPath));
                        if (l_node1 != null && l_node1.HasChildNodes)
                        {
                            XmlNodeList l_nodes = l_node1.ChildNodes;
                            foreach (XmlNode l_childNode in l_nodes)
                            {
                                l_ReturnData = l_childNode.InnerText;
                                break;
                            }
                        }
                        break;
                    // The root, namespace and prefix cases ignore xPath and read from the document
                    // element itself.
                    case "root":
                        l_ReturnData = theDocument.DocumentElement.LocalName;
                        break;
                    case "namespace":
                        l_ReturnData = theDocument.DocumentElement.NamespaceURI;
                        break;
                    case "prefix":
                        l_ReturnData = theDocument.DocumentElement.Prefix;
                        break;
                    // An unrecognised type does not throw; the caller must check for the "Error."
                    // prefix to tell this apart from a real value.
                    default:
                        l_ReturnData = "Error. TSHandler.Handler.XMLHandler_GetInfo: Unknown type parameter: " + type;
                        break;
                }
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.XMLHandler_GetInfo: type=" + type + ". Exception=" + ex.Message;
            }

            return l_ReturnData;
        }

        /// <summary>
        /// Takes the first child of the document element as the header and scans only its direct
        /// children. Name matching uses Contains, so a prefixed name such as "x:MessageIdentifier"
        /// also matches, and when several children match the same text the last one in document
        /// order wins. The return string stays empty unless an exception occurs; missing fields
        /// just leave their out values as "".
        /// </summary>
        public string XMLHandler_GetHeaderInfo(XmlDocument theDocument, out string SenderPartyIdentifier, out string ReceiverPartyIdentifier, out string MessageIdentifier)
        {
            string l_ReturnData = "";
            SenderPartyIdentifier = "";
            ReceiverPartyIdentifier = "";
            MessageIdentifier = "";
            try
            {
                // FirstChild is whatever node comes first, so a comment or text node placed before
                // the header element would become the node whose children are scanned.
                XmlNode l_headernode = theDocument.DocumentElement.FirstChild;
                foreach (XmlNode l_childnode in l_headernode)
                {
                    if (l_childnode.Name.Contains("SenderPartyIdentifier"))
                    {
                        SenderPartyIdentifier = l_childnode.InnerText;
                    }
                    if (l_childnode.Name.Contains("ReceiverPartyIdentifier"))
                    {
                        ReceiverPartyIdentifier = l_childnode.InnerText;
                    }
                    if (l_childnode.Name.Contains("MessageIdentifier"))
                    {
                        MessageIdentifier = l_childnode.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.XMLHandler_GetHeaderInfo:. Exception=" + ex.Message;
            }


            return l_ReturnData;
        }


        /// <summary>
        /// Same as the XmlDocument overload, but starting from any node and with no "prefix" case,
        /// so "prefix" falls to the unknown-type error.
        /// </summary>
        public string XMLHandler_GetInfo(XmlNode theDocument, string type, string xPath)
        {
            string l_ReturnData = "";
            try
            {
                switch (type.ToLower())
                {
                    case "node":
                        // BuildXPath always produces a path starting with "/", which XPath
                        // evaluates from the document root, so the search covers the whole owner
                        // document, not just the subtree under theDocument.
                        XmlNode l_node = theDocument.SelectSingleNode(BuildXPath(xPath));
                        if (l_node != null)
                        {
                            l_ReturnData = l_node.InnerText;
                        }
                        break;
                    case "childnode":
                        XmlNode l_node1 = theDocument.SelectSingleNode(BuildXPath(xPath));
                        if (l_node1 != null && l_node1.HasChildNodes)
                        {
                            XmlNodeList l_nodes = l_node1.ChildNodes;
                            foreach (XmlNode l_childNode in l_nodes)
                            {
                                l_ReturnData = l_childNode.InnerText;
                                break;
                            }
                        }
                        break;
                    case "root":
                        l_ReturnData = theDocument.LocalName;
                        break;
                    case "namespace":
                        l_ReturnData = theDocument.NamespaceURI;
                        break;
                    // The root and namespace cases read the passed node itself, so these two are
                    // the only ones that depend on which node is given.
                    default:
                        l_ReturnData = "Error. TSHandler.Handler.XMLHandler_GetInfo: Unknown type parameter: " + type;
                        break;
                }
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.XMLHandler_GetInfo: type=" + type + ". Exception=" + ex.Message;
            }

            return l_ReturnData;
        }

        /// <summary>
        /// Returns the node itself instead of its text; any other type, no match, or an exception
        /// all yield null, since the catch discards the exception.
        /// </summary>
        public XmlNode XMLHandler_GetNode(XmlDocument theDocument, string type, string xPath)
        {
            XmlNode l_ReturnData = null;
            try
            {
                switch (type.ToLower())
                {
                    case "node":
                        // The match is only assigned when non-null, so the null initial value
                        // doubles as the not-found result.
                        XmlNode l_node = theDocument.DocumentElement.SelectSingleNode(BuildXPath(xPath));
                        if (l_node != null)
                        {
                            l_ReturnData = l_node;
                        }
                        break;
                    case "childnode":
                        // The first entry of ChildNodes is returned as is, which may be a text
                        // node rather than an element.
                        XmlNode l_node1 = theDocument.DocumentElement.SelectSingleNode(BuildXPath(xPath));
                        if (l_node1 != null && l_node1.HasChildNodes)
                        {
                            XmlNodeList l_nodes = l_node1.ChildNodes;
                            foreach (XmlNode l_childNode in l_nodes)
                            {
                                l_ReturnData = l_childNode;
                                break;
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }

            return l_ReturnData;
        }

        /// <summary>
        /// theSchema is handed to XmlSchemaSet.Add as a location, with the target namespace taken
        /// from the schema itself. The document is serialised back to text and re-read through a
        /// validating reader, so the event handler collects every error and warning rather than
        /// stopping at the first; the result is empty when no events fired.
        /// </summary>
        public string XMLHandler_SchemaValidate(XmlDocument theDocument, string theSchema)
        {
            string l_ReturnData = "";
            try
            {
                // The instance fields must be cleared here because the handler only appends;
                // without this, messages from an earlier call would be reported again.
                eventCount = 0;
                eventMessage = "";

                // xml er loaded xml document; external DTDs and entities are not fetched
                XmlReaderSettings l_settings = new XmlReaderSettings();
                l_settings.ValidationType = ValidationType.Schema;
                // DTDs are parsed but, with no resolver, external DTDs and entities are not
                // loaded.
                l_settings.DtdProcessing = DtdProcessing.Parse;
                l_settings.XmlResolver = null;

                // Add schemaer
                l_settings.Schemas.Add(null, theSchema);

                // tilføj event listener til validering resultat
                l_settings.ValidationEventHandler += new ValidationEventHandler(this.SchemaValidationEventHandler);
                // InnerXml excludes nothing from the content but is re-parsed, so validation runs
                // on the serialised text, not on the live DOM objects.
                XmlReader r = XmlReader.Create(new StringReader(theDocument.InnerXml), l_settings);

                // læs hele XML dokumentet
                while (r.Read()) { }

                // checker ValidationEvent fundet ?
                if (eventMessage != "")
                {
                    // Messages are joined with no separator, e.g. two events give "1) first2)
                    // second" after the header line.
                    l_ReturnData = "Schema Errors:" + Environment.NewLine + eventMessage + Environment.NewLine;
                }

            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.XMLHandler_SchemaValidate: Exception=" + ex.Message;
            }
            return l_ReturnData;
        }


        /// <summary>
        /// Called by the reader for each error or warning; both severities are treated alike and
        /// counted.
        /// </summary>
        private void SchemaValidationEventHandler(object sender, ValidationEventArgs args)
        {
            eventCount++;

            eventMessage = eventMessage + eventCount.ToString() + ") " + args.Message;
        }

        /// <summary>
        /// theSchematron is the location of an XSLT stylesheet whose output is expected to be an
        /// element containing "error" children. Each such child whose text lacks "WARNING:" is
        /// counted and listed as "n) text" under a "Schematron Errors:" header; if none qualify, or
        /// the output root has no children, the result is empty.
        /// </summary>
        public string XMLHandler_SchematronValidate(XmlDocument theDocument, string theSchematron)
        {
            string l_ReturnData = "";
            int l_Errors = 0;
            // A new compiled transform is built on every call, so the stylesheet is loaded and
            // compiled each time.
            XslCompiledTransform l_XSLDoc = new XslCompiledTransform();
            XmlDocument l_xmlDOM = new XmlDocument();
            // Collects a slash-joined trail of steps reached, so the catch can report how far the
            // method got.
            string l_ProgressBar = "";
            try
            {
                l_ProgressBar = "Load CompiledTransform";

                // XsltSettings.Default leaves the document() function and embedded script
                // disabled, and the null resolver stops the stylesheet from importing or including
                // other files.
                l_XSLDoc.Load(theSchematron, XsltSettings.Default, null);

                l_ProgressBar += "/CreateNavigator";
                // Creating a navigator for the XML document.
                using (XmlWriter l_xmlWriter = l_xmlDOM.CreateNavigator().AppendChild())
                {
                    // Transforming into a writer on the empty DOM's navigator builds the result
                    // tree directly in l_xmlDOM, with no string round trip.
                    l_XSLDoc.Transform(theDocument, null, l_xmlWriter);
                }
                l_ProgressBar += "/root";
                XmlElement rootElement = l_xmlDOM.DocumentElement;
                // If the transform produced no root element, DocumentElement is null and this line
                // throws, which the catch reports with the trail ending at "/root".
                if (rootElement.ChildNodes.Count > 0)
                {
                    l_ProgressBar += "/ChildNodes";
                    // Collecting all error string in a message string.
                    XmlNodeList l_xResults = rootElement.ChildNodes;

                    foreach (XmlNode l_xnode in l_xResults)
                    {
                        // The name test is case-insensitive but uses Name, so a prefixed
                        // "svrl:error" would not match; text containing "WARNING:" is treated as a
                        // warning and skipped.
                        if (l_xnode.Name.ToLower() == "error" && !l_xnode.InnerText.Contains("WARNING:"))
                        {
                            l_Errors++;
                            l_ReturnData = l_ReturnData + l_Errors + ") " + l_xnode.InnerText + Environment.NewLine;
                        }
                    }
                    if (l_Errors > 0)
                    {
                        // The header is prefixed only when at least one error was counted, keeping
                        // the success result empty.
                        l_ReturnData = "Schematron Errors:" + Environment.NewLine + l_ReturnData;
                    }
                }
            }
            catch (Exception ex)
            {
                // The trail and stylesheet location are included so the failing step can be seen
                // from the message alone.
                l_ReturnData = "Error. TSHandler.Handler.XMLHandler_SchematronValidate: TraceIt=" + l_ProgressBar + " theSchematron=" + theSchematron + " Exception=" + ex.Message;
            }
            l_XSLDoc = null;
            l_xmlDOM = null;

            return l_ReturnData;
        }

        // CONFIG HANDLER **********************************************************************************************************

        public string CONFIGHandler_GetKeyValue(string theKey)
        {
            // A missing key makes the AppSettings indexer return null, so callers can get null, a
            // value, or an "Error." string.
            string l_ReturnData = "";
            try
            {
                l_ReturnData = ConfigurationManager.AppSettings[theKey];
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.CONFIGHandler_GetKeyValue: theKey=" + theKey + ". Exception=" + ex.Message;
            }
            return l_ReturnData;
        }

        /// <summary>
        /// Unlike the method above, this never returns null: a missing key or any exception gives
        /// String.Empty.
        /// </summary>
        public string CONFIGHandler_GetKeyValueOrEmptyString(string theKey)
        {
            var l_ReturnData = String.Empty;
            try
            {
                var appSettings = ConfigurationManager.AppSettings;
                // Keys are compared with ==, which is case-sensitive, whereas the AppSettings
                // indexer ignores case; the first exact match ends the loop.
                for (int i = 0; i < appSettings.Count; i++)
                {
                    if (theKey == appSettings.GetKey(i))
                    {
                        l_ReturnData = appSettings[i];
                        break;
                    }
                }
            }
            catch 
            {
                // Any failure reading the configuration is hidden behind the empty result.
                l_ReturnData = String.Empty;
            }
            return l_ReturnData;
        }


        #region FILE HANDLER **********************************************************************************************************

        /// <summary>
        /// Overwrites the file (append is false) using Encoding.UTF8, which writes a byte order
        /// mark before the text; the result is empty on success or an "Error." string.
        /// </summary>
        public string FILEHandler_Write(string fileString, string fileName)
        {
            string l_ReturnData = "";
            // The writer is created before the try, so a bad path or missing folder throws out of
            // the method instead of producing an error string.
            System.IO.StreamWriter file = new System.IO.StreamWriter(fileName, false, Encoding.UTF8);
            try
            {
                //Write this line of text to the file
                file.Write(fileString);
                //Close the file
                file.Close();
            }
            catch (Exception ex)
            {
                // If Write throws, Close is not reached on this path.
                l_ReturnData = "Error. TSHandler.Handler.FILEHandler_Write: fileName=" + fileName + ". Exception=" + ex.Message;
            }
            file = null;
            return l_ReturnData;
        }
        #endregion

        #region SQL HANDLER **********************************************************************************************************

        //FIND INTEGRATION SETUP ******************************************************************************************************

        public string SQLHandler_SelectIntegration(string serverName, string databaseName, string eanNumber, out DataTable integrationData)
        {
            // Returns the integration rows for one company EAN in integrationData; no rows is not
            // an error, only an empty table.
            string l_ReturnData = "";
            string l_sqlStatement = "Select * From [NS TS Integration Setup] Where [COMPANY EAN] = @CompanyEan";
            integrationData = null;
            try
            {
                // The EAN travels as a parameter, so its text is never spliced into the statement.
                integrationData = SqlSelect(serverName, databaseName, l_sqlStatement, CommandType.Text, SqlParam("@CompanyEan", eanNumber));
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_SelectIntegration: serverName=" + serverName + " databaseName=" + databaseName + " eanNumber=" + eanNumber + ". Exception=" + ex.Message;
            }
            return l_ReturnData;
        }

        //FIND DOCUMENT TYPES *********************************************************************************************************
        public string SQLHandler_SelectDocTypes(string serverName, string databaseName, string nameSpace, string rootName, string ledgerName, out DataTable doctypesData)
        {
            // The table name is built from the ledger name and a fixed suffix, e.g. ledger "Main"
            // gives [Main$NS TS Document Type].
            string l_ReturnData = "";
            string l_sqlStatement;

            // Identifiers cannot be parameters, so the ledger name is spliced in after
            // EscapeIdentifier doubles any "]" so it cannot close the bracket early.
            l_sqlStatement = "Select * From [" + EscapeIdentifier(ledgerName) + "$NS TS Document Type] Where Namespace = @Namespace And Root = @Root";
            doctypesData = null;
            try
            {
                doctypesData = SqlSelect(serverName, databaseName, l_sqlStatement, CommandType.Text, SqlParam("@Namespace", nameSpace), SqlParam("@Root", rootName));
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_SelectDoctypes: serverName=" + serverName + " databaseName=" + databaseName + " nameSpace=" + nameSpace + " rootName=" + rootName + " ledgerName=" + ledgerName + ". Exception=" + ex.Message;
            }
            return l_ReturnData;
        }

        //FIND EXCHANGE ***************************************************************************************************************
        public string SQLHandler_SelectExchange(string serverName, string databaseName, string ledgerName, string entryNo, out XmlDocument theDocument)
        {
            string l_ReturnData = "";
            // Only the XML Document column of one entry is read, keyed by entry number.
            string l_sqlStatement = "Select [XML Document] From [" + EscapeIdentifier(ledgerName) + "$NS TS Exchange] Where [Entry No_] = @EntryNo";
            XmlDocument l_XmlDocument = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // stored XML.
            l_XmlDocument.XmlResolver = null;
            theDocument = null;
            try
            {
                // The entry number is sent as a string parameter; SQL Server converts it when
                // comparing with the column.
                DataTable l_ReturnTable = SqlSelect(serverName, databaseName, l_sqlStatement, CommandType.Text, SqlParam("@EntryNo", entryNo));
                DataRow l_ReturnRow;
                // An unknown entry number yields an empty table, so Rows[0] throws and the caller
                // receives an "Error." string instead of a null document.
                l_ReturnRow = l_ReturnTable.Rows[0];
                // The column value is passed through ToUTF8String before parsing; see that method
                // for which characters survive.
                String l_xmlString = ToUTF8String(l_ReturnRow["XML Document"].ToString());
                l_XmlDocument.LoadXml(l_xmlString);
                theDocument = l_XmlDocument;
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_SelectExchange: serverName=" + serverName + " databaseName=" + databaseName + " ledgerName=" + ledgerName + " documentId=" + entryNo + ". Exception=" + ex.Message;

            }
            return l_ReturnData;
        }

        //FIND DOCUMENT ***************************************************************************************************************
        public string SQLHandler_SelectDocument(string serverName, string databaseName, string trackingId, out string theErrorMessage, out string documentType, out XmlDocument theDocument)
        {

            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            // Reads one tracked document with its stored error message and document type.
            string l_sqlStatement = "Select XmlDocument, ErrorMessage, [Document Type] From tblDocument Where TrackingId = @TrackingId";
            XmlDocument l_XmlDocument = new XmlDocument();
            l_XmlDocument.XmlResolver = null;

            theErrorMessage = "";
            documentType = "";
            theDocument = null;
            try
            {
                l_ProgressBar = "DataTable";
                // The trail label names the last step reached, which the catch reports as TraceIt.
                DataTable l_ReturnTable = SqlSelect(serverName, databaseName, l_sqlStatement, CommandType.Text, SqlParam("@TrackingId", trackingId));
                l_ProgressBar = "DataRow";
                DataRow l_ReturnRow;

                // No matching tracking id means no row, so this throws and the trail stays at
                // "DataRow".
                l_ReturnRow = l_ReturnTable.Rows[0];
                l_ProgressBar = "LoadXml";
                // The stored text must be well-formed XML; otherwise LoadXml throws and the out
                // values keep their empty defaults.
                l_XmlDocument.LoadXml(l_ReturnRow["XmlDocument"].ToString());
                l_ProgressBar = "theDocument";
                theErrorMessage = l_ReturnRow["ErrorMessage"].ToString();
                l_ProgressBar = "documentType";
                documentType = l_ReturnRow["Document Type"].ToString();
                theDocument = l_XmlDocument;
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_SelectDocument: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " trackingId=" + trackingId + ". Exception=" + ex.Message;

            }
            return l_ReturnData;
        }

        /// <summary>
        /// Returns every document whose RefTrackingId points at the given tracking id, as
        /// XmlDocument and TrackingId columns; no matches gives an empty table.
        /// </summary>
        public string SQLHandler_SelectRefDocuments(string serverName, string databaseName, string reftrackingId, out DataTable theDocuments)
        {
            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            string l_sqlStatement = "Select XmlDocument, TrackingId From tblDocument Where RefTrackingId = @RefTrackingId";
            theDocuments = null;

            try
            {
                l_ProgressBar = "DataTable";
                theDocuments = SqlSelect(serverName, databaseName, l_sqlStatement, CommandType.Text, SqlParam("@RefTrackingId", reftrackingId));
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_SelectRefDocuments: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " trackingId=" + reftrackingId + ". Exception=" + ex.Message;

            }
            return l_ReturnData;
        }

        /// <summary>
        /// Runs a stored procedure with no parameters through the params SqlSelect overload with an
        /// empty array, so the constructor flag does not apply here.
        /// </summary>
        public string SQLHandler_SelectViaStoredProcedure(string serverName, string databaseName, string storedProcedure, out DataTable theResult)
        {

            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            theResult = null;

            try
            {
                l_ProgressBar = "DataTable";
                theResult = SqlSelect(serverName, databaseName, storedProcedure, CommandType.StoredProcedure);
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SelectViaStoredProcedure: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " storedProcedure=" + storedProcedure + ". Exception=" + ex.Message;

            }
            return l_ReturnData;
        }

        /// <summary>
        /// Names and values pair up by index and are all sent as VarChar; the name array's length
        /// drives the loop, so a shorter value array throws.
        /// </summary>
        public string SQLHandler_SelectViaStoredProcedure(string serverName, string databaseName, string storedProcedure, string[] sqlParmName, string[] sqlParmValue, out DataTable theResult)
        {

            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            theResult = null;

            try
            {
                l_ProgressBar = "DataTable";
                // This is the only public route into the SqlSelect overload that honours the
                // provider-specific-types flag.
                theResult = SqlSelect(serverName, databaseName, storedProcedure, CommandType.StoredProcedure, sqlParmName, sqlParmValue);
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SelectViaStoredProcedure: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " storedProcedure=" + storedProcedure + ". Exception=" + ex.Message;

            }
            return l_ReturnData;
        }


        //INSERT DOCUMENT ***************************************************************************************************************
        public string SQLHandler_InsertDocument(string serverName, string databaseName, string trackingId, string fromEAN, string toEAN, string docType, string reftrackingId, string errorMessage, XmlDocument theDocument)
        {
            // Inserts the document with ReceivedDate set by the server, StateId 1 and the full
            // outer XML. Afterwards, if the insert succeeded or hit a duplicate key, a non-empty
            // errorMessage is written by SQLHandler_UpdateDocumentError, and its result becomes
            // the return value.
            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            string l_sqlOutput = "";
            string l_sqlStatement = "";
            string l_error = "";

            // OuterXml serialises the whole document; a null theDocument throws here, before the
            // try, and reaches the caller.
            l_sqlOutput = theDocument.OuterXml;

            l_sqlStatement = "Insert Into tblDocument " +
            "(TrackingId, ReceivedDate, StateId, OriginalFrom, OriginalTo, [Document Type], RefTrackingId, ErrorMessage, XmlDocument)" +
            "values(@TrackingId,getdate(),1,@OriginalFrom,@OriginalTo,@DocumentType,@RefTrackingId,@ErrorMessage,@XmlDocument)";

            try
            {
                l_ProgressBar = "Insert document";
                // All values go as parameters, so quotes in the XML need no escaping.
                SqlRun(serverName, databaseName, l_sqlStatement,
                    SqlParam("@TrackingId", trackingId),
                    SqlParam("@OriginalFrom", fromEAN),
                    SqlParam("@OriginalTo", toEAN),
                    SqlParam("@DocumentType", docType),
                    SqlParam("@RefTrackingId", reftrackingId),
                    SqlParam("@ErrorMessage", l_error.Replace("'", "")),
                    SqlParam("@XmlDocument", l_sqlOutput));
            }

            catch (SqlException ex)
            {
                //Violation of primary key.
                switch (ex.Number)
                {
                    // Error 1205 means the statement was chosen as a deadlock victim; the bare
                    // word "deadlock" lets callers tell this apart from an "Error." result.
                    case 1205:
                        l_ReturnData = "deadlock";
                        break;
                    // Error 2601 is a duplicate key in a unique index; it leaves the result empty,
                    // so the same tracking id can be inserted again without failing, and the
                    // follow-up error update still runs.
                    case 2601:
                        break;
                    default:
                        l_ReturnData = "Error. TSHandler.Handler.SQLHandler_InsertDocument: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " trackingId=" + trackingId + " fromEAN=" + fromEAN + " toEAN=" + toEAN + " docType=" + docType + " sqlStatement=" + l_sqlStatement + ". SqlMessage=" + ex.Number.ToString() + " - " + ex.Message;
                        break;
                }
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_InsertDocument: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " trackingId=" + trackingId + " fromEAN=" + fromEAN + " toEAN=" + toEAN + " docType=" + docType + " sqlStatement=" + l_sqlStatement + ". Exception=" + ex.Message;

            }
            // The update runs only when nothing failed above, so a deadlock or other error is
            // never masked by the update's own result.
            if (l_ReturnData == "" && errorMessage != "")
            {
                l_ReturnData = SQLHandler_UpdateDocumentError(serverName, databaseName, trackingId, docType, errorMessage);
            }
            return l_ReturnData;
        }

        //UPDATE DOCUMENT ERROR MESSAGE ********************************************************************************************************
        public string SQLHandler_UpdateDocumentError(string serverName, string databaseName, string trackingId, string documentType, string errorMessage)
        {

            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            string l_sqlStatement = "";
            string l_msg = "";

            // An empty message skips the cleanup, so the update writes an empty string, clearing
            // any earlier error.
            if (errorMessage != "")
            {
                // Single quotes are removed before escaping, so MakeXmlText never produces
                // "&apos;" here.
                l_msg = errorMessage.Replace("'", "");
                // Escaping happens before the length check, so the limit counts the escaped form,
                // e.g. a single "&" takes five characters.
                l_msg = MakeXmlText(l_msg);
                // Keeps the stored text at most 7800 characters.
                if (l_msg.Length > 7800)
                {
                    l_msg = l_msg.Substring(0, 7800);
                    // A cut landing just after an "&" would leave a bare ampersand; that last
                    // character is replaced by a space, keeping the length at 7800.
                    if (l_msg.EndsWith("&"))
                    {
                        l_msg = l_msg.Substring(0, 7799) + " ";
                    }
                }

            }

            // The row is matched on both tracking id and document type; if none matches, nothing
            // is updated and no error is reported.
            l_sqlStatement = "Update tblDocument Set ErrorMessage = @ErrorMessage Where TrackingId = @TrackingId And [Document Type] = @DocumentType";

            try
            {
                l_ProgressBar = "Update document";
                SqlRun(serverName, databaseName, l_sqlStatement,
                    SqlParam("@ErrorMessage", l_msg),
                    SqlParam("@TrackingId", trackingId),
                    SqlParam("@DocumentType", documentType));
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_UpdateDocumentError: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " trackingId=" + trackingId + " sqlStatement=" + l_sqlStatement + ". Exception=" + ex.Message;

            }
            return l_ReturnData;
        }


        //INSERT EXCHANGE ***************************************************************************************************************
        public string SQLHandler_InsertExchange(string serverName, string databaseName, string ledgerName, string toEAN, string fromEAN, string trackingId, string userId, string errorMessage, string SDresponse, string certificateSubject, string nameSpace, string root, string tableid, string documentid, string SenderPartyIdentifierType, string ReceiverPartyIdentifierType, string status)
        {
            // Writes one exchange row per call into the ledger's exchange table. A non-empty
            // errorMessage sets the validation flag to 1 and is stored with single quotes turned
            // into acute accents and cut to 250 characters, e.g. "it's" becomes "it´s".
            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            string l_sqlStatement = "";
            string l_quotes = "'";
            // The acute accent replaces single quotes so the stored text keeps a visible
            // apostrophe-like mark.
            string l_altQuotes = "´";
            string l_errormessage = "";
            string l_validationError = "0";

            // l_validationError can only be "0" or "1", which is why it is spliced into the
            // statement as a literal.
            if (errorMessage != "")
            {
                l_validationError = "1";
                l_errormessage = errorMessage.Replace(l_quotes, l_altQuotes);
                if (l_errormessage.Length > 250)
                {
                    l_errormessage = l_errormessage.Substring(0, 250);
                }
            }

            // Date gets the server's current date as "yyyy-mm-dd" (style 21 cut to ten
            // characters), and Time gets the current "hh:mi:ss" (style 108) after a fixed date
            // prefix, so Time carries only the time of day. Status is always 1 and the error
            // column between Sender Certificate and Namespace is always ''.
            l_sqlStatement = "Insert Into [" + EscapeIdentifier(ledgerName) + "$NS TS Exchange] " +

            "(Status, " +
            "[Validation Error], " +
            "[Sender Party Identifier], " +
            "[Receiver Party Identifier], " +
            "Date, " +
            "Time, " +
            "[User ID], " +
            "[Tracking ID], " +
            "[SendDocument Response], " +
            "[Sender Certificate], " +
            "[Navision Error], " +
            "[Namespace], " +
            "[Root], " +
            "TS_Status," +
            "TS_TableId," +
            "TS_DocumentId," +
            "[Sender Party Identifier Type]," +
            "[Receiver Party Identifier Type],  " +
            "[Error Message]) " +

            " values(1," + l_validationError + ",@SenderPartyIdentifier,@ReceiverPartyIdentifier,convert(varchar(10), GETDATE(), 21),('1754-01-01 ' + convert(varchar(10), GETDATE(), 108)),@UserId,@TrackingId,@SendDocumentResponse,@SenderCertificate,'',@Namespace,@Root,@Status,@TableId,@DocumentId,@SenderPartyIdentifierType,@ReceiverPartyIdentifierType,@ErrorMessage)";

            // The parameter list is built before the try, so a null userId or SDresponse throws
            // from ToUpper or Replace out of the method.
            SqlParameter[] l_sqlParameters = new SqlParameter[]
            {
                SqlParam("@SenderPartyIdentifier", fromEAN),
                SqlParam("@ReceiverPartyIdentifier", toEAN),
                SqlParam("@UserId", userId.ToUpper()),
                SqlParam("@TrackingId", trackingId),
                SqlParam("@SendDocumentResponse", SDresponse.Replace("'", "")),
                SqlParam("@SenderCertificate", certificateSubject),
                SqlParam("@Namespace", nameSpace),
                SqlParam("@Root", root),
                SqlParam("@Status", status),
                SqlParam("@TableId", tableid),
                SqlParam("@DocumentId", documentid),
                SqlParam("@SenderPartyIdentifierType", SenderPartyIdentifierType),
                SqlParam("@ReceiverPartyIdentifierType", ReceiverPartyIdentifierType),
                SqlParam("@ErrorMessage", l_errormessage.Replace("'", ""))
            };

            try
            {
                l_ProgressBar = "Insert Exchange";
                // The parameter names here must match the placeholders in the values clause one
                // for one.
                SqlRun(serverName, databaseName, l_sqlStatement, l_sqlParameters);
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_InsertExchange: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " ledgerName=" + ledgerName + " trackingId=" + trackingId + " sqlStatement=" + l_sqlStatement + ". Exception=" + ex.Message;
            }
            return l_ReturnData;
        }

        /// <summary>
        /// Writes one log row into the ledger's data log table; the error message gets the same
        /// quote replacement and 250-character cut as in SQLHandler_InsertExchange, and Date and
        /// Time are split the same way.
        /// </summary>
        public string SQLHandler_InsertWFSDataLog(string serverName, string databaseName, string ledgerName, 
            string trackingId, string userId, string programName, string errorMessage, string status, string tableNo, string tableName, string recordCount)
        {
            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            string l_sqlStatement = "";
            string l_quotes = "'";
            string l_altQuotes = "´";
            string l_errormessage = "";

            // An empty message is stored as an empty string, since SqlParam never sends null.
            if (errorMessage != "")
            {
                l_errormessage = errorMessage.Replace(l_quotes, l_altQuotes);
                if (l_errormessage.Length > 250)
                {
                    l_errormessage = l_errormessage.Substring(0, 250);
                }
            }

            // Numeric-looking columns such as the table number and record count receive strings
            // and rely on SQL Server's implicit conversion.
            l_sqlStatement = "Insert Into [" + EscapeIdentifier(ledgerName) + "$WFS Data Log] " +
            "([Table No_], " +
            "[Table Name], " +
            "Status, " +
            "[Date], " +
            "[Time], " +
            "[Tracking ID], " +
            "[No_ of Records]," +
            "[Program Name]," +
            "[User Id]," +
            "[Error Message])" +
            "values(@TableNo,@TableName,@Status,convert(varchar(10), GETDATE(), 21),('1754-01-01 ' + convert(varchar(10), GETDATE(), 108))," +
            "@TrackingId,@RecordCount,@ProgramName,@UserId,@ErrorMessage)";

            try
            {
                l_ProgressBar = "Insert WFSDataLog";
                SqlRun(serverName, databaseName, l_sqlStatement,
                    SqlParam("@TableNo", tableNo),
                    SqlParam("@TableName", tableName),
                    SqlParam("@Status", status),
                    SqlParam("@TrackingId", trackingId),
                    SqlParam("@RecordCount", recordCount),
                    SqlParam("@ProgramName", programName),
                    SqlParam("@UserId", userId),
                    SqlParam("@ErrorMessage", l_errormessage));
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_InsertWFSDataLog: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " sqlStatement=" + l_sqlStatement + ". Exception=" + ex.Message;
            }
            return l_ReturnData;
        }

        /// <summary>
        /// Inserts one transaction log row; timeNow is stored as given, so its text must be in a
        /// form the Date Time column accepts.
        /// </summary>
        public string SQLHandler_InsertWFSTransactionLog(string serverName, string databaseName, string ledgerName, string tableNo, string entryNo, string vendorNo, string documentType, string documentNo, string externalDocumentNo, string paymentStatus, string timeNow)
        {
            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            string l_sqlStatement = "";

            // Every column comes from a parameter; only the ledger name is spliced in, after
            // escaping.
            l_sqlStatement = "Insert Into [" + EscapeIdentifier(ledgerName) + "$WFS Transaction Log] " +

            "([Table No_], " +
            "[Entry No_]," +
            "[Vendor No_]," +
            "[Document Type]," +
            "[Document No_]," +
            "[External Document No_]," +
            "[Payment Status]," +
            "[Date Time])" +
            "values(@TableNo,@EntryNo,@VendorNo,@DocumentType,@DocumentNo,@ExternalDocumentNo,@PaymentStatus,@DateTime)";

            try
            {
                l_ProgressBar = "Insert WFSTransactionLog";
                SqlRun(serverName, databaseName, l_sqlStatement,
                    SqlParam("@TableNo", tableNo),
                    SqlParam("@EntryNo", entryNo),
                    SqlParam("@VendorNo", vendorNo),
                    SqlParam("@DocumentType", documentType),
                    SqlParam("@DocumentNo", documentNo),
                    SqlParam("@ExternalDocumentNo", externalDocumentNo),
                    SqlParam("@PaymentStatus", paymentStatus),
                    SqlParam("@DateTime", timeNow));
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_InsertWFSTransactionLog: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " sqlStatement=" + l_sqlStatement + ". Exception=" + ex.Message;
            }
            return l_ReturnData;
        }

        /// <summary>
        /// Sets payment status and time on rows matching all six key columns; when none match,
        /// ExecuteNonQuery's count is discarded, so no error is reported.
        /// </summary>
        public string SQLHandler_UpdateWFSTransactionLog(string serverName, string databaseName, string ledgerName, string tableNo, string entryNo, string vendorNo, string documentType, string documentNo, string externalDocumentNo, string paymentStatus, string timeNow)
        {
            string l_ProgressBar = "Start";
            string l_ReturnData = "";
            string l_sqlStatement = "";

            // Every key column must match exactly; one differing value, such as a trailing space
            // in the document number, leaves the row unchanged.
            l_sqlStatement = "Update [" + EscapeIdentifier(ledgerName) + "$WFS Transaction Log] Set [Payment Status] = @PaymentStatus, [Date Time] = @DateTime " +
            "Where [Table No_] = @TableNo And [Entry No_] = @EntryNo And [Vendor No_] = @VendorNo And [Document Type] = @DocumentType" +
            " And [Document No_] = @DocumentNo And [External Document No_] = @ExternalDocumentNo";

            try
            {
                l_ProgressBar = "Update WFSTransactionLog";
                SqlRun(serverName, databaseName, l_sqlStatement,
                    SqlParam("@PaymentStatus", paymentStatus),
                    SqlParam("@DateTime", timeNow),
                    SqlParam("@TableNo", tableNo),
                    SqlParam("@EntryNo", entryNo),
                    SqlParam("@VendorNo", vendorNo),
                    SqlParam("@DocumentType", documentType),
                    SqlParam("@DocumentNo", documentNo),
                    SqlParam("@ExternalDocumentNo", externalDocumentNo));
            }

            catch (Exception ex)
            {
                l_ReturnData = "Error. TSHandler.Handler.SQLHandler_UpdateWFSTransactionLog: TraceIt=" + l_ProgressBar + " serverName=" + serverName + " databaseName=" + databaseName + " sqlStatement=" + l_sqlStatement + ". Exception=" + ex.Message;
            }
            return l_ReturnData;
        }

        #endregion

        #region STRING CONVERSION ******************************************************************************************************
        /// <summary>
        /// Encodes the text as ISO-8859-1 bytes, converts those bytes to UTF-8 and decodes them as
        /// UTF-8. Characters in the Latin-1 range come back unchanged, while any others are turned
        /// into "?" by the ISO encoder's default replacement, e.g. "€" becomes "?".
        /// </summary>
        public String ToUTF8String(String stringToConvert)
        {
            Byte[] isoSd;                                                   // Storage for the input string
            Encoding utf8;
            Encoding iso;
            Byte[] utfSd;                                                   // Storage for the Unicode string

            iso = Encoding.GetEncoding("ISO-8859-1");                       // Set source to ISO
            isoSd = iso.GetBytes(stringToConvert);                          // Into byte
            utf8 = Encoding.UTF8;                                           // Set target to UTF8
            // Encoding.Convert decodes with the source encoding and re-encodes with the target, so
            // the final GetString sees valid UTF-8.
            utfSd = Encoding.Convert(iso, utf8, isoSd);                     // Do the conversion
            return (utf8.GetString(utfSd));                                 // Return the converted string
        }

        /// <summary>
        /// Escapes the five XML special characters so the text can sit inside an element; "&amp;"
        /// goes first so the ampersands of later entities are not escaped again, e.g. "a&lt;b"
        /// becomes "a&amp;lt;b", not "a&amp;amp;lt;b".
        /// </summary>
        public string ReplaceXmlEntityReferences(string xmlString)
        {
            return xmlString.Replace("&", "&amp;")
                            .Replace("<", "&lt;")
                            .Replace(">", "&gt;")
                            .Replace("'", "&apos;")
                            .Replace("\"", "&quot;");
        }
        #endregion

        #region UDDI HANDLER ***************************************************************************************************

        /// <summary>
        /// Looks up an EAN receiver in the registry and returns, through instances, a concatenation
        /// of &lt;Instance&gt; fragments naming the endpoint, certificate subject, and each process
        /// profile. Only the first lookup response is used. The return value is empty on success,
        /// "Not found. " when no fragment was built, or an error with the step trail.
        /// </summary>
        public string UDDIHandler_GetUDDIValues(string toEAN, string documentTypeUDDIId, string uddiUrl, string uddiUrlBackup, out string instances)
        {
            string l_ProgressBar = "";
            string l_ReturnData = "";
            string l_uddiUrl = "";
            string l_certSubject = "";
            string l_profileName = "";
            bool l_Found = false;
            string l_instances = "";

            //*********************** OIOXML ELEKTRONISK REGNING ********************************
            string l_uddiProfileOioxmlRegning = "uddi:cd8a1434-ae29-4f6d-a26d-f0f25f2d3da6";
            // These names and ids pair with the three recognised document type ids below and are
            // used only in the fallback fragment when a response lists no processes.
            string l_profileOioxmlRegning = "OIOXML Elektronisk Regning";

            //*********************** OIOXML ELEKTRONISK KREDITNOTA *****************************
            string l_uddiProfileOioxmlKreditnota = "uddi:45533597-5a1a-4c15-bea1-ff3e9ebe5c29";
            string l_profileOioxmlKreditnota = "OIOXML Elektronisk Kreditnota";

            //*********************** NKS 2.0.2 ************************************************
            string l_uddiProfileNks = "uddi:fbc05a80-bde5-11dc-a81d-bfc65441a808";
            string l_profileNks = "NKS2.0";


            l_instances = "";
            try
            {
                // The id is compared in lower case; an unknown id leaves the profile name and
                // fallback id empty, which disables the fallback.
                switch (documentTypeUDDIId.ToLower())
                {
                    case "uddi:bc99bb01-80f9-4f52-89dc-edf7732c56f9":
                        l_profileName = l_profileOioxmlRegning;
                        l_uddiUrl = l_uddiProfileOioxmlRegning;
                        break;
                    case "uddi:3bbc9cf0-3c4c-11dc-98be-6976502198bd":
                        l_profileName = l_profileOioxmlKreditnota;
                        l_uddiUrl = l_uddiProfileOioxmlKreditnota;
                        break;
                    case "uddi:f283bd90-a247-11dc-a80b-bfc65441a808":
                        l_profileName = l_profileNks;
                        l_uddiUrl = l_uddiProfileNks;
                        break;
                }

                // The trail grows with each step, so an error shows every stage reached, e.g.
                // "/Prepare UDDI/Set UDDI Config/...".
                l_ProgressBar = l_ProgressBar + "/Prepare UDDI";

                // This overload always treats the receiver as an EAN.
                IdentifierEan identifer = new IdentifierEan(toEAN);
                // The document type id goes to the library as given, not lower-cased.
                UddiId l_ProfileUddiId = new UddiGuidId(documentTypeUDDIId, true);

                //set up config object (caller issues)
                l_ProgressBar = l_ProgressBar + "/Set UDDI Config";
                UddiConfig c = new UddiConfig();

                // Primary and backup endpoints share one registry entry, in that order.
                Registry reg = new Registry();
                reg.Endpoints = new List<string>();
                reg.Endpoints.Add(uddiUrl);
                reg.Endpoints.Add(uddiUrlBackup);

                // A single registry is placed in the prioritised list.
                LookupRegistryFallbackConfig config = new LookupRegistryFallbackConfig();
                config.PrioritizedRegistryList = new List<Registry>();
                config.PrioritizedRegistryList.Add(reg);

                List<UddiId> lsProcessDefinitionIdToCheck = new List<UddiId>();
                List<EndpointAddressTypeCode> eatc = new List<EndpointAddressTypeCode>();
                // The list holds one default EndpointAddressTypeCode value, which is passed as the
                // accepted endpoint type.
                eatc.Add(default(EndpointAddressTypeCode));

                l_ProgressBar = l_ProgressBar + "/Set UDDI Parameters";
                LookupParameters parameters = new LookupParameters(identifer, l_ProfileUddiId, eatc);

                //make uddilookupclient (caller issue)
                l_ProgressBar = l_ProgressBar + "/Make UddiLookupClient";
                // The client is built fresh on each call from the config above.
                RegistryLookupClient uddiClient = new RegistryLookupClient(config);

                l_ProgressBar = l_ProgressBar + "/Lookup RaspConfigFile = " + ConfigurationHandler.ConfigFilePath;
                //carry out lookup
                l_ProgressBar = l_ProgressBar + "/Lookup";
                // The lookup can throw on network or registry failures, which the catch reports
                // with the trail.
                List<UddiLookupResponse> l_LookupResponse = uddiClient.Lookup(parameters);

                l_ProgressBar = l_ProgressBar + "/Check Count";
                // uddiClient.Lookup could return 2 responses for same document (OIOXML).
                // Normally there should only be one.
                if (l_LookupResponse.Count > 0)
                {
                    l_ProgressBar = l_ProgressBar + "/Get UrlAndCertificate";
                    //get URL and cert
                    string l_certSub = ReplaceXmlEntityReferences(l_LookupResponse[0].CertificateSubjectSerialNumber.SubjectString);
                    string l_conEndPoint = l_LookupResponse[0].EndpointAddress.GetKeyAsString();


                    l_ProgressBar = l_ProgressBar + "/Loop Processes";
                    // Every process listed on the first response adds one fragment, all sharing
                    // that response's endpoint and certificate.
                    foreach (ProcessRoleDefinition l_ProcessRole in l_LookupResponse[0].Processes)
                    {
                        l_Found = true;
                        // The fragments are appended without a wrapping root element, so the
                        // caller must wrap them before parsing as one document.
                        l_instances = l_instances + "<Instance><EndPointUri>" + l_conEndPoint + "</EndPointUri><Certificate>" + l_certSub + "</Certificate><ProfileName>" +
                            l_ProcessRole.Name + "</ProfileName><Profile>" + l_ProcessRole.ProcessDefinitionId.ID + "</Profile></Instance>";
                    }


                    //Handle that the query for a document type is no longer found.
                    if (!l_Found && l_uddiUrl != "")
                    {
                        // With a response but no processes, a single fragment is built from the
                        // fixed profile name and id chosen by the switch above.
                        l_ProgressBar = l_ProgressBar + "/Hack";
                        l_instances = "<Instance><EndPointUri>" + l_conEndPoint + "</EndPointUri><Certificate>" + l_certSub + "</Certificate><ProfileName>" +
                            l_profileName + "</ProfileName><Profile>" + l_uddiUrl + "</Profile></Instance>";
                    }

                }
                // An empty fragment string covers no responses, and no processes for an
                // unrecognised type; both give "Not found. ".
                if (l_instances == "")
                {
                    l_ReturnData = "Not found. ";
                }
            }
            catch (Exception ex)
            {
                // On error the instances out value keeps whatever was built before the failure.
                l_ReturnData = "Error. TraceIt: " + l_ProgressBar + " Exception: " + ex.Message;
            }

            instances = l_instances;
            return l_ReturnData;
        }

        /// <summary>
        /// Works like the overload above but lets the caller choose the identifier scheme, and
        /// walks every response the lookup returns, so two responses for the same document give
        /// fragments for both. The fallback fragment uses the endpoint and certificate of the last
        /// response.
        /// </summary>
        public string UDDIHandler_GetUDDIValues(string toEAN, string toKeyType, string documentTypeUDDIId, string uddiUrl, string uddiUrlBackup, out string instances)
        {
            string l_ProgressBar = "";
            string l_ReturnData = "";
            string l_uddiUrl = "";
            string l_certSubject = "";
            string l_profileName = "";
            string l_profileUddiId = "";
            bool l_Found = false;
            string l_instances = "";

            //*********************** OIOXML ELEKTRONISK REGNING ********************************
            string l_uddiProfileOioxmlRegning = "uddi:cd8a1434-ae29-4f6d-a26d-f0f25f2d3da6";
            string l_profileOioxmlRegning = "OIOXML Elektronisk Regning";

            //*********************** OIOXML ELEKTRONISK KREDITNOTA *****************************
            string l_uddiProfileOioxmlKreditnota = "uddi:45533597-5a1a-4c15-bea1-ff3e9ebe5c29";
            string l_profileOioxmlKreditnota = "OIOXML Elektronisk Kreditnota";

            //*********************** NKS 2.0.2 ************************************************
            string l_uddiProfileNks = "uddi:fbc05a80-bde5-11dc-a81d-bfc65441a808";
            string l_profileNks = "NKS2.0";


            l_instances = "";
            try
            {
                // Here the fallback id goes into l_profileUddiId, leaving l_uddiUrl free for the
                // endpoint taken from each response.
                switch (documentTypeUDDIId.ToLower())
                {
                    case "uddi:bc99bb01-80f9-4f52-89dc-edf7732c56f9":
                        l_profileName = l_profileOioxmlRegning;
                        l_profileUddiId = l_uddiProfileOioxmlRegning;
                        break;
                    case "uddi:3bbc9cf0-3c4c-11dc-98be-6976502198bd":
                        l_profileName = l_profileOioxmlKreditnota;
                        l_profileUddiId = l_uddiProfileOioxmlKreditnota;
                        break;
                    case "uddi:f283bd90-a247-11dc-a80b-bfc65441a808":
                        l_profileName = l_profileNks;
                        l_profileUddiId = l_uddiProfileNks;
                        break;
                }

                l_ProgressBar = l_ProgressBar + "/Prepare UDDI";

                Identifier identifer;
                // The scheme name is matched case-sensitively, so "ean" or "cvr" fall to the
                // default.
                switch (toKeyType)
                {
                    case "EAN":
                        identifer = new IdentifierEan(toEAN);
                        break;
                    case "CVR":
                        identifer = new IdentifierCvr(toEAN);
                        break;
                    case "OVT":
                        identifer = new IdentifierOvt(toEAN);
                        break;
                    case "DUNS":
                        identifer = new IdentifierDuns(toEAN);
                        break;
                    case "IBAN":
                        identifer = new IdentifierIban(toEAN);
                        break;
                    case "P":
                        identifer = new IdentifierP(toEAN);
                        break;
                    case "SE":
                        identifer = new IdentifierSe(toEAN);
                        break;
                    case "VANS":
                        identifer = new IdentifierVans(toEAN);
                        break;
                    // Any unrecognised scheme, including null, is treated as EAN.
                    default:
                        identifer = new IdentifierEan(toEAN);
                        break;
                }


                UddiId l_ProfileUddiId = new UddiGuidId(documentTypeUDDIId, true);

                //set up config object (caller issues)
                l_ProgressBar = l_ProgressBar + "/Set UDDI Config";
                UddiConfig c = new UddiConfig();

                // Primary and backup endpoints share one registry entry, in that order.
                Registry reg = new Registry();
                reg.Endpoints = new List<string>();
                reg.Endpoints.Add(uddiUrl);
                reg.Endpoints.Add(uddiUrlBackup);

                LookupRegistryFallbackConfig config = new LookupRegistryFallbackConfig();
                config.PrioritizedRegistryList = new List<Registry>();
                config.PrioritizedRegistryList.Add(reg);

                List<UddiId> lsProcessDefinitionIdToCheck = new List<UddiId>();
                List<EndpointAddressTypeCode> eatc = new List<EndpointAddressTypeCode>();
                eatc.Add(default(EndpointAddressTypeCode));

                l_ProgressBar = l_ProgressBar + "/Set UDDI Parameters";
                LookupParameters parameters = new LookupParameters(identifer, l_ProfileUddiId, eatc);

                //make uddilookupclient (caller issue)
                l_ProgressBar = l_ProgressBar + "/Make UddiLookupClient";
                RegistryLookupClient uddiClient = new RegistryLookupClient(config);

                l_ProgressBar = l_ProgressBar + "/Lookup RaspConfigFile = " + ConfigurationHandler.ConfigFilePath;
                //carry out lookup
                l_ProgressBar = l_ProgressBar + "/Lookup";
                // The lookup can throw on network or registry failures, which the catch reports
                // with the trail.
                List<UddiLookupResponse> l_LookupResponse = uddiClient.Lookup(parameters);

                l_ProgressBar = l_ProgressBar + "/Check Count";
                // uddiClient.Lookup could return 2 responses for same document (OIOXML).
                // Normally there should only be one.
                if (l_LookupResponse.Count > 0)
                {
                    // The certificate and endpoint variables are overwritten per response, so
                    // after the loop they hold the last response's values.
                    foreach (UddiLookupResponse l_Response in l_LookupResponse)
                    {
                        l_ProgressBar = l_ProgressBar + "/Get UrlAndCertificate";
                        //get URL and cert
                        l_certSubject = l_Response.CertificateSubjectSerialNumber.SubjectString;
                        l_certSubject = ReplaceXmlEntityReferences(l_certSubject);
                        // The endpoint key is inserted into the fragment as is.
                        l_uddiUrl = l_Response.EndpointAddress.GetKeyAsString();

                        l_ProgressBar = l_ProgressBar + "/Loop Processes";
                        // This overload reads ProcessRoles where the other reads Processes; each
                        // role adds one fragment.
                        foreach (ProcessRoleDefinition l_ProcessRole in l_Response.ProcessRoles)
                        {
                            l_Found = true;
                            l_instances = l_instances + "<Instance><EndPointUri>" + l_uddiUrl + "</EndPointUri><Certificate>" + l_certSubject + "</Certificate><ProfileName>" +
                                l_ProcessRole.Name + "</ProfileName><Profile>" + l_ProcessRole.ProcessDefinitionId.ID + "</Profile></Instance>";
                        }
                    }

                    //Handle that the query for a document type is no longer found.
                    if (!l_Found && l_profileUddiId != "")
                    {
                        // Runs only when none of the responses listed a role and the document type
                        // was one of the three recognised ids.
                        l_ProgressBar = l_ProgressBar + "/Hack";
                        l_instances = "<Instance><EndPointUri>" + l_uddiUrl + "</EndPointUri><Certificate>" + l_certSubject + "</Certificate><ProfileName>" +
                            l_profileName + "</ProfileName><Profile>" + l_profileUddiId + "</Profile></Instance>";
                    }

                }
                // "Not found. " is returned when no response arrived, or when none listed a role
                // and the type was unrecognised.
                if (l_instances == "")
                {
                    l_ReturnData = "Not found. ";
                }
            }
            catch (Exception ex)
            {
                l_ReturnData = "Error. TraceIt: " + l_ProgressBar + " Exception: " + ex.Message;
            }

            instances = l_instances;
            return l_ReturnData;
        }
        #endregion

        #region ERROR HANDLER ETC ***************************************************************************************************
        /// <summary>
        /// Builds the return text with an XML-escaped exception, and logs the unescaped text to the
        /// Windows event log under a source named after classname with event id 88. If that write
        /// fails, the return text gains the failure and the current Windows user name, and a second
        /// entry with id 89 is written under a fixed source.
        /// </summary>
        public string ERRORHandler_ErrorMessage(string classname, string methodname, string TraceIt, string errorEx)
        {
            string l_return;
            l_return = classname + "." + methodname + " - TraceIt=" + TraceIt + " - Exception=" + MakeXmlText(errorEx);
            try
            {
                // WriteEntry uses classname as the event source, so an unregistered source or
                // missing rights to create it makes this throw.
                EventLog.WriteEntry(classname, classname + "." + methodname + " failed at TraceIt: " + TraceIt + Environment.NewLine + "Exception: " + errorEx, EventLogEntryType.Error, 88);
            }
            catch (Exception ex)
            {
                l_return = l_return + ". TSHandler.Handler.ERRORHandler_ErrorMessage got this Exception=" + ex.Message;
                // The account name is added to help trace permission problems with the event log.
                l_return = l_return + ". User=" + WindowsIdentity.GetCurrent().Name;
                // If this second write also throws, the exception leaves the method.
                EventLog.WriteEntry("TSHandler.Handler", "TSHandler.Handler.ERRORHandler_ErrorMessage failed. TraceIt: " + TraceIt + Environment.NewLine + "Exception: " + ex.Message, EventLogEntryType.Error, 89);
            }
            return l_return;

        }

        /// <summary>
        /// Returns a small TSRoot XML status fragment with Status ERROR, the location, trail,
        /// message and time.
        /// </summary>
        public string ERRORHandler_BuildErrorMessage(string classname, string methodname, string TraceIt, string timesec, string message)
        {
            string l_message;
            // Escaping happens before the cut, so the 1024-character limit counts escaped text,
            // e.g. 300 "&" characters become 1500 characters and are cut to 1024.
            l_message = MakeXmlText(message);
            if (l_message.Length > 1024)
            {
                l_message = l_message.Substring(0, 1024);
            }
            // Only the message is escaped; the class, method, trail and time text go in as passed.
            return ("<TSRoot><Status>ERROR</Status><Message>" + classname + "." + methodname + ". TraceIt=" + TraceIt + ". Message=" + l_message + "</Message><Time>" + timesec + "</Time></TSRoot>");

        }

        /// <summary>
        /// Opens a connection, runs the command through a data adapter and returns the filled
        /// table. With no parameters the params array is empty, so AddRange adds nothing.
        /// </summary>
        private DataTable SqlSelect(string sqlServer, string sqlDatabase, string sqlStatement, CommandType cType, params SqlParameter[] sqlParameters)
        {
            DataTable l_DataTable = new DataTable();
            // Windows authentication is used, and Connect Timeout=10 caps the wait for opening at
            // ten seconds.
            SqlConnection l_SqlConnection = new
            SqlConnection("Data Source=" + sqlServer + ";Initial Catalog=" + sqlDatabase + ";Integrated Security=SSPI;Persist Security Info=False;Connect Timeout=10");

            // Open runs before the try, so a failed open throws without reaching the finally, and
            // callers report it through their own catch.
            l_SqlConnection.Open();
            SqlCommand sqlCommand = new SqlCommand(sqlStatement, l_SqlConnection);
            sqlCommand.CommandType = cType;
            // SqlParameter objects can belong to only one command, which holds here because each
            // call builds fresh ones with SqlParam.
            sqlCommand.Parameters.AddRange(sqlParameters);
            SqlDataAdapter sqlAdapter = new
            SqlDataAdapter(sqlCommand);

            // Fill executes the command and reads every row into the table.
            try
            {
                sqlAdapter.Fill(l_DataTable);
            }
            finally
            {
                // Closing in finally returns the connection to the pool even when Fill throws.
                l_SqlConnection.Close();
            }
            sqlAdapter = null;
            sqlCommand = null;
            l_SqlConnection = null;
            return (l_DataTable);
        }

        /// <summary>
        /// The array form used for stored procedures with caller-supplied parameter names and
        /// values.
        /// </summary>
        private DataTable SqlSelect(string sqlServer, string sqlDatabase, string sqlStatement, CommandType cType, string[] sqlParmNames, string[] sqlParmValues)
        {
            DataTable l_DataTable = new DataTable();
            SqlConnection l_SqlConnection = new SqlConnection("Data Source=" + sqlServer + ";Initial Catalog=" + sqlDatabase + ";Integrated Security=SSPI;Persist Security Info=False;Connect Timeout=10");
            l_SqlConnection.Open();
            SqlCommand sqlCommand = new SqlCommand(sqlStatement, l_SqlConnection);
            sqlCommand.CommandType = cType;
            int i;
            // The loop runs once per name, so both arrays must be at least as long as the name
            // array; a null names array throws here.
            for (i = 0; i < sqlParmNames.Length; i++)
            {
                // Every parameter is VarChar whatever the procedure declares, leaving conversion
                // to SQL Server.
                sqlCommand.Parameters.Add(sqlParmNames[i], SqlDbType.VarChar);
                sqlCommand.Parameters[sqlParmNames[i]].Value = sqlParmValues[i];
            }
            SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
            // Only this path uses the constructor flag, so a Handler created with true returns
            // SqlTypes values in this table alone.
            sqlAdapter.ReturnProviderSpecificTypes = g_returnProviderSpecifikTypes;
            try
            {
                sqlAdapter.Fill(l_DataTable);
            }
            finally
            {
                l_SqlConnection.Close();
            }
            sqlAdapter = null;
            sqlCommand = null;
            l_SqlConnection = null;
            return (l_DataTable);
        }

        /// <summary>
        /// Runs one non-query statement on a fresh connection; the affected-row count is discarded,
        /// so callers cannot tell whether any row changed.
        /// </summary>
        private void SqlRun(string sqlServer, string sqlDatabase, string sqlStatement, params SqlParameter[] sqlParameters)
        {
            SqlConnection l_SqlConnection = new
            SqlConnection("Data Source=" + sqlServer + ";Initial Catalog=" + sqlDatabase + ";Integrated Security=SSPI;Persist Security Info=False;Connect Timeout=10");
            // As in SqlSelect, the open happens outside the try.
            l_SqlConnection.Open();
            SqlCommand sqlCommand = new SqlCommand(sqlStatement, l_SqlConnection);
            sqlCommand.Parameters.AddRange(sqlParameters);
            try
            {
                // SqlException from the server propagates to the caller, which lets
                // SQLHandler_InsertDocument inspect its error number.
                sqlCommand.ExecuteNonQuery();
            }
            finally
            {
                l_SqlConnection.Close();
            }
            sqlCommand = null;
            l_SqlConnection = null;
        }

        /// <summary>
        /// A null value becomes an empty string, so the column gets '' instead of the parameter
        /// being left without a value, which makes SQL Server reject the call.
        /// </summary>
        private SqlParameter SqlParam(string parmName, string parmValue)
        {
            // The type is inferred from the string value, so these parameters go as NVarChar.
            return new SqlParameter(parmName, parmValue ?? "");
        }

        /// <summary>
        /// Makes a name safe to place between square brackets: null becomes "" and each "]" is
        /// doubled, e.g. "A]B" becomes "A]]B".
        /// </summary>
        private string EscapeIdentifier(string identifierPart)
        {
            return (identifierPart ?? "").Replace("]", "]]");
        }

        public string BuildXPath(string xpath)
        {
            string l_path = "/";

            // A null xpath throws here; callers in this class catch that and return their error
            // result.
            string[] l_paths = xpath.Split('/');

            // An upper bound above zero means at least one slash, so the path is built step by
            // step; the leading "/" plus each "/" step makes the first step a descendant search
            // anywhere in the document.
            if (l_paths.GetUpperBound(0) > 0)
            {
                foreach (string l_lPath in l_paths)
                {
                    // Names are wrapped in single quotes, so a name containing a quote would make
                    // the XPath invalid.
                    l_path = l_path + "/*[name()='" + l_lPath + "']";
                }
            }
            else
            {
                // A single name with no slash matches that element at any depth.
                l_path = "//*[name()='" + xpath + "']";
            }

            return l_path;
        }

        /// <summary>
        /// Escapes the five XML special characters for use as element text, doing "&amp;" first so
        /// the later entities stay intact, e.g. 'a"b' becomes "a&amp;quot;b".
        /// </summary>
        public string MakeXmlText(string theText)
        {
            char d = '"';

            // A null argument throws here.
            string l_message = theText.Replace("&", "&amp;");
            l_message = l_message.Replace("<", "&lt;");
            l_message = l_message.Replace(">", "&gt;");
            l_message = l_message.Replace("'", "&apos;");
            l_message = l_message.Replace(d.ToString(), "&quot;");
            return l_message;
        }

        #endregion
    }
}
