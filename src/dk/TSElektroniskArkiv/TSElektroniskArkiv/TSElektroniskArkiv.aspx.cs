/*
 * Renders an archived XML document from a logging database as a web page, with trees that link to
 * its embedded attachments and to its reply documents. Page_Load runs a fixed chain of steps:
 * query values, configuration, integration row, document, replies, root and namespace, document
 * type, attachments and XSLT rendering. Each step runs only while the shared rString field is
 * still empty. The fields carry results from one step to the next, so the order matters:
 * configuration supplies the database used for the integration lookup, and that row supplies the
 * logging database the document is read from. Base64 attachments are decoded into session slots
 * keyed "id_n" and linked either to ShowImage.aspx or, for recognised XML, back to this page,
 * which then reads the bytes from the session instead of the database.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Text;

using talrenix.dk.Transportlag.TSHandler;


namespace talrenix.dk.Transportlag.TSElektroniskArkiv
{
    public partial class TSElektroniskArkiv : System.Web.UI.Page
    {
        /// <summary>
        /// ClassName, MethodName and TraceIt are handed to the error builder; each step overwrites
        /// MethodName and TraceIt, so a message names the last method and trace point that set
        /// them, including nested helpers.
        /// </summary>
        private string ClassName = "TSElektroniskArkiv";
        private string MethodName = "";

        /// <summary>
        /// TraceIt is replaced at the start of most steps and extended with "/..." inside loops, so
        /// the error text shows how far the step got.
        /// </summary>
        private string TraceIt = "Start";

        /// <summary>
        /// The req_ fields come from the query string (server and database are later replaced from
        /// configuration), and the int_ fields from the integration row found by EAN.
        /// </summary>
        private string req_Id = "";
        private string req_EAN = "";
        private string req_SqlServerName = "";
        private string req_DatabaseName = "";

        private string int_LedgerName = "";
        private string int_LoggingSqlServerName = "";
        private string int_LoggingDatabaseName = "";

        /// <summary>
        /// Filled from the document-type row: the full path of the XSLT file and the XPath that
        /// selects embedded attachment nodes; an empty value makes the rendering step or the
        /// attachment step do nothing.
        /// </summary>
        private string typ_XsltFileName = "";
        private string typ_Xpath = "";

        /// <summary>
        /// Root element name and namespace of the loaded document, used as the keys of the
        /// document-type lookup and in the page messages.
        /// </summary>
        private string doc_Root = "";
        private string doc_Namespace = "";

        /// <summary>
        /// Serialized XML of the current document; GetRefXmlDocument overwrites it with each reply
        /// document it loads.
        /// </summary>
        private string xmlDocString = "";

        /// <summary>
        /// Shared status slot: empty means continue, and any text stops the remaining steps in
        /// Page_Load and is shown as the error.
        /// </summary>
        private string rString = "";
        /// <summary>
        /// errMessage and documentType are out values from the document query; errMessage is
        /// displayed without stopping the chain.
        /// </summary>
        private string errMessage = "";
        private string documentType = "";

        private DataTable dt_DocumentType = new DataTable();
        /// <summary>
        /// Receives the integration rows from GetIntValues; only the first row is read.
        /// </summary>
        private DataTable dt_IntegrationSetup = new DataTable();

        /// <summary>
        /// Root node of the attachment tree; FindEmbeddedDocuments adds one child per matched node
        /// and relabels it when there are none.
        /// </summary>
        private TreeNode treeNodeImage = new TreeNode("Vis bilag...");
        private TreeNode treeNodeAppResponse = new TreeNode("Retursvar");

        private XmlDocument xmlDoc;
        private XmlDocument refxmlDoc;

        /// <summary>
        /// Supplies configuration, SQL, XML and error-message helpers; callers here treat an empty
        /// returned string as success and a value starting with "Error. " as a failure.
        /// </summary>
        private Handler handler = new Handler();

        protected void Page_Load(object sender, EventArgs e)
        {
            MethodName = "Page_Load";

            // The message panel starts hidden and is shown by whichever step has something to
            // report.
            panMessage.Visible = false;

            // errorShown stays true except when the document type is not registered; that case
            // shows its own Danish hint instead of the generic error text.
            bool errorShown = true;

            try
            {
                TraceIt = "Get RequestValues";
                GetRequestValues();

                if (rString == "")
                {
                    TraceIt = "Get Application Values";
                    GetAppValues();
                }

                if (rString == "")
                {
                    TraceIt = "Get Integration Values";
                    GetIntValues();
                }

                if (rString == "")
                {
                    TraceIt = "Get XmlDocument";
                    GetXmlDocument();
                }

                // At this point the document has loaded, so any note returned with it is shown
                // before continuing.
                if (rString == "")
                {
                    if (errMessage != "")
                    {
                        panMessage.Visible = true;
                        lblMessage.Text += "Error Message: <br>" + errMessage;
                    }

                    hylType.Text = "Dokumenttype: "  + documentType;
                    TraceIt = "Get RefXmlDocuments";
                    GetRefXmlDocument();
                }

                if (rString == "")
                {
                    TraceIt = "Get DocInfo";
                    GetDocInfo();
                }

                if (rString == "")
                {
                    TraceIt = "Get DocTypes";
                    GetDocTypes();

                    // A non-empty result without the "Error. " prefix is read as the type not
                    // being registered, and it is prepended to any earlier message text.
                    if (rString != "" && !rString.StartsWith("Error. "))
                    {
                        errorShown = false;
                        rString = "Dokumenttypen <b>" + doc_Root + "</b> er ikke registreret. Tryk på <u><b>Original XML...</b></u> for at se dokumentet.";
                        lblMessage.Text = rString + "<br><br>" + lblMessage.Text;
                    }
                }

                if (rString == "")
                {
                    TraceIt = "Find Embedded Documents";
                    FindEmbeddedDocuments();
                }

                // Rendering happens only when every earlier step left rString empty; otherwise the
                // else branch reports whichever step failed.
                if (rString == "")
                {
                    TraceIt = "Transform XmlDocument";
                    TransformXmlDocument();
                }
                else
                {
                    panMessage.Visible = true;

                    if (errorShown)
                    {
                        lblMessage.Text += "Error Message: <br>" + handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", rString);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything the steps did not handle themselves, tagged with the last
                // MethodName and TraceIt values.
                panMessage.Visible = true;
                lblMessage.Text += "Error Message: <br>" + handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", ex.Message);
            }
        }

        /// <summary>
        /// Recognises attachment IDs by the "_n" suffix that FindEmbeddedDocuments appends:
        /// "4711_2" gives true, "4711" has no underscore, "_5" has its underscore at position 0,
        /// and "4711_" or "4711_x" fail to parse, so all three give false.
        /// </summary>
        private bool IsEmbeddedRequestID(string requestID)
        {
            bool isIntValue;

            //Get position of last underscore
            int pos = requestID.LastIndexOf("_");

            //No underscore found?
            if (pos <= 0)
                return false;

            //Is characters after last underscore numeric?
            string s = requestID.Substring(pos + 1);

            try
            {
                // Convert.ToInt32 throws for non-numeric text and for values beyond Int32, such as
                // "99999999999"; both cases count as not embedded.
                Convert.ToInt32(s);
                isIntValue = true;
            }
            catch
            {
                return false;
            }

            return isIntValue;
        }

        //The following function converts a Byte array into a MemoryStream:
        private MemoryStream ConvertByteArrayToMemoryStream(byte[] byteArray)
        {
            // A null array throws here, which the caller's catch reports; the position is reset to
            // 0 so XmlDocument.Load reads from the first byte.
            MemoryStream stream = new MemoryStream(byteArray.Length);
            stream.Write(byteArray, 0, byteArray.Length);
            stream.Position = 0;
            return stream;
        }

        //The following functions convert a Byte array into a string:
        private char[] ConvertByteArrayToCharArray(byte[] byteArray)
        {
            // Decodes as UTF-8 into an array sized exactly by GetCharCount; a null input returns
            // null rather than an empty array.
            char[] TXTChars = null;
            UTF8Encoding encodingTXT = new UTF8Encoding();

            if (byteArray != null)
            {
                TXTChars = new char[encodingTXT.GetCharCount(byteArray, 0, byteArray.Length)];
                encodingTXT.GetDecoder().GetChars(byteArray, 0, byteArray.Length, TXTChars, 0);
            }
            return TXTChars;
        }
        private string ConvertCharArrayToString(char[] charArray)
        {
            // A null array throws here; the builder is presized to the char count.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(charArray.Length);
            foreach (char c in charArray)
            {
                builder.Append(c);
            }

            return builder.ToString();
        }
        /// <summary>
        /// Returns null for null input, otherwise the UTF-8 decoded text built from
        /// ConvertByteArrayToCharArray.
        /// </summary>
        private string ConvertByteArrayToString(byte[] byteArray)
        {
            if (byteArray != null)
            {
                char[] TXTChars = ConvertByteArrayToCharArray(byteArray);
                System.Text.StringBuilder builder = new System.Text.StringBuilder(TXTChars.Length);
                foreach (char c in TXTChars)
                {
                    builder.Append(c);
                }
                return builder.ToString();
            }
            return null;
        }

        private void GetRequestValues()
        {
            MethodName = "GetRequestValues";

            try
            {
                TraceIt = "Request QueryString";
                // QueryString returns null for an absent key, so any of these may be null; the SQL
                // and DB values are overwritten by GetAppValues.
                req_Id = Request.QueryString["ID"];
                req_EAN = Request.QueryString["EAN"];
                req_SqlServerName = Request.QueryString["SQL"];
                req_DatabaseName = Request.QueryString["DB"];

                TraceIt = "Set Xml hyperlink";
                // The "Original XML" link asks ShowImage for the string that GetXmlDocument stores
                // in the session under the same ID.
                hylXml.NavigateUrl = "./ShowImage.aspx?Id=" + req_Id + "&Type=text/xml";
            }
            catch (Exception e)
            {
                rString = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }
        }
        /// <summary>
        /// Replaces the server and database names taken from the query string with the configured
        /// values, so only configuration decides where the integration and document-type lookups
        /// go.
        /// </summary>
        private void GetAppValues()
        {
            MethodName = "GetAppValues";

            try
            {
                TraceIt = "Get SqlServerName";
                req_SqlServerName = handler.CONFIGHandler_GetKeyValue("SqlServerName");

                // The trace text is appended to here, so a failure shows both lookups in order.
                TraceIt += "/Get DatabaseName";
                req_DatabaseName = handler.CONFIGHandler_GetKeyValue("DatabaseName");

                // Both results are checked; if both carry "Error. ", the database message is kept
                // because it is assigned last.
                if (req_SqlServerName.StartsWith("Error. "))
                {
                    rString = req_SqlServerName;
                }

                if (req_DatabaseName.StartsWith("Error. "))
                {
                    rString = req_DatabaseName;
                }
            }
            catch (Exception e)
            {
                rString = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }
        }
        private void GetIntValues()
        {
            MethodName = "GetIntValues";

            try
            {
                TraceIt = "Get Integration";
                // The handler's return value becomes rString directly, so a lookup message for an
                // unknown EAN stops the chain.
                rString = handler.SQLHandler_SelectIntegration(req_SqlServerName, req_DatabaseName, req_EAN, out dt_IntegrationSetup);

                if (rString == "")
                {
                    TraceIt = "DataRow";
                    // When the handler reports success, at least one row is expected; an empty
                    // table throws IndexOutOfRangeException, which is reported under the trace
                    // "DataRow".
                    DataRow rDr = dt_IntegrationSetup.Rows[0];

                    int_LedgerName = rDr["COMPANY NAME"].ToString();
                    int_LoggingDatabaseName = rDr["LoggingDbName"].ToString();
                    int_LoggingSqlServerName = rDr["LoggingDB SqlServer"].ToString();
                }
            }
            catch (Exception e)
            {
                rString = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }
        }
        private void GetXmlDocument()
        {               
            MethodName = "GetXmlDocument";

            try
            {
                TraceIt = "New xmlDoc";
                xmlDoc = new XmlDocument();

                // IDs without an "_n" suffix are looked up in the logging database; suffixed IDs
                // name attachments decoded earlier in this session.
                if (!IsEmbeddedRequestID(req_Id))
                {
                    //Original document
                    TraceIt = "Get tblDocument";
                    // The out parameter replaces the empty xmlDoc created above with the document
                    // read from the database, and also supplies the note and the type name.
                    rString = handler.SQLHandler_SelectDocument(int_LoggingSqlServerName, int_LoggingDatabaseName, req_Id, out errMessage, out documentType, out xmlDoc);

                    if (rString == "")
                    {
                        TraceIt = "Load xmlDocString";
                        xmlDocString = xmlDoc.OuterXml;

                        //Save in session - needed when showing embedded images
                        Session[req_Id] = xmlDoc.InnerXml.ToString();
                    }
                }
                else
                {
                    //Embedded document. Retreive from session
                    TraceIt = "Get embedde document from session";
                    // Expects the byte array stored by FindEmbeddedDocuments; an empty slot or a
                    // non-byte value throws and ends up in rString through the catch.
                    xmlDoc.Load(ConvertByteArrayToMemoryStream((Byte[])Session[req_Id]));
                    xmlDocString = xmlDoc.OuterXml;

                    string rDocRootNodeName = string.Empty;
                    string rDocNameSpaceName = string.Empty;

                    // Attachments have no database type name, so the root element name is shown as
                    // the document type.
                    GetDocInformation(xmlDoc, out rDocRootNodeName, out rDocNameSpaceName);
                    documentType = rDocRootNodeName;
                }
            }
            catch (Exception e)
            {
                rString = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }
        }

        private void GetRefXmlDocument()
        {
            MethodName = "GetRefXmlDocument";

            try
            {
                // The response root stays "(Ingen Retursvar)" when no reply rows exist; the first
                // row relabels it, and each row adds one child.
                TreeNode rTreeNodeResponse = new TreeNode();
                rTreeNodeResponse.Text = "(Ingen Retursvar)";
                rTreeNodeResponse.ToolTip = "Der er ingen tekniske/forretningsmæssige Retursvar.";

                DataTable dt = new DataTable();

                string rTextTrackingId = "";
                string rTextResponseType = "";

                TraceIt = "Get tblDocument";
                rString = handler.SQLHandler_SelectRefDocuments(int_LoggingSqlServerName, int_LoggingDatabaseName, req_Id, out dt);

                if (rString == "")
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        TraceIt = "DataRow";
                        DataRow rDr = dt.Rows[i];

                        refxmlDoc = new XmlDocument();

                        TraceIt = "Load xmlDoc";
                        rTextTrackingId = rDr["TrackingId"].ToString();
                        // Each row's XmlDocument column is parsed as XML; one malformed row throws
                        // and aborts the whole step.
                        refxmlDoc.LoadXml(rDr["XmlDocument"].ToString());
                        xmlDocString = refxmlDoc.OuterXml;

                        TraceIt = "Get Response Type";
                        // The child label is the cbc:ResponseCode value returned by the handler,
                        // HTML-encoded because it comes from document content.
                        rTextResponseType = handler.XMLHandler_GetInfo(refxmlDoc, "Node", "cbc:ResponseCode");
                       

                        TreeNode rTreeNodeResponseSub = new TreeNode();
                        rTreeNodeResponseSub.Text = Server.HtmlEncode(rTextResponseType);
                        // Reply links reopen this page with the reply's TrackingId and the same
                        // EAN, so replies are rendered by the same chain.
                        rTreeNodeResponseSub.NavigateUrl = "TSElektroniskArkiv.aspx?ID=" + rTextTrackingId + "&EAN=" + req_EAN;

                        rTreeNodeResponse.Text = "Vis Retursvar...";
                        rTreeNodeResponse.ToolTip = "Vis tekniske/forretningsmæssige Retursvar.";

                        rTreeNodeResponse.ChildNodes.Add(rTreeNodeResponseSub);

                        //Make tree leaves underlined
                        tvAppResponse.LeafNodeStyle.Font.Underline = true;
                    }

                    // The tree is rebuilt and collapsed so that only the root shows until the user
                    // expands it.
                    tvAppResponse.Nodes.Clear();
                    tvAppResponse.Nodes.Add(rTreeNodeResponse);
                    tvAppResponse.CollapseAll();
                }

            }
            catch (Exception e)
            {
                rString = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }
        }

        private void GetDocInfo()
        {
            MethodName = "GetDocInfo";

            try
            {
                // Fills doc_Root and doc_Namespace for GetDocTypes; a non-empty returned message
                // stops the chain.
                rString = GetDocInformation(xmlDoc, out doc_Root, out doc_Namespace);
            }
            catch (Exception e)
            {
                rString = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }
        }

        /// <summary>
        /// Returns "" on success, otherwise the failing handler text or the built message; the
        /// namespace is only asked for once the root lookup succeeded.
        /// </summary>
        private string GetDocInformation(XmlDocument xmlDocument, out string rootNodeName, out string nameSpaceName)
        {
            MethodName = "GetDocInformation";

            // Outputs start empty, but after a failed root lookup rootNodeName holds the "Error. "
            // text, so callers must check the returned message first.
            rootNodeName = string.Empty;
            nameSpaceName = string.Empty;

            string errorMessage = string.Empty;

            try
            {
                TraceIt = "Get rootNodeName";
                rootNodeName = handler.XMLHandler_GetInfo(xmlDocument, "root", "");

                if (rootNodeName.StartsWith("Error. "))
                {
                    errorMessage = rootNodeName;
                }
                else
                {
                    TraceIt = "Get nameSpaceName";
                    nameSpaceName = handler.XMLHandler_GetInfo(xmlDocument, "namespace", "");

                    if (nameSpaceName.StartsWith("Error. "))
                    {
                        errorMessage = nameSpaceName;
                    }
                }
            }
            catch (Exception e)
            {
                errorMessage = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }

            return errorMessage;
        }

        private void GetDocTypes()
        {
            MethodName = "GetDocType";

            try
            {
                TraceIt = "Get Doctypes";
                // Passing true lets a missing stylesheet be announced on the page; the nested
                // checks for attachments pass false.
                rString = GetDocumentTypes(req_SqlServerName, req_DatabaseName, doc_Namespace, doc_Root, int_LedgerName, out typ_XsltFileName, out typ_Xpath, true);
            }
            catch (Exception e)
            {
                rString = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }
        }

        /// <summary>
        /// Looks up the type row by namespace, root and ledger and returns the handler's message;
        /// on success it gives the stylesheet's physical path and the attachment XPath.
        /// </summary>
        private string GetDocumentTypes(string sqlServerName, string databaseName, string nameSpaceName, string rootNodeName, string ledgerName, out string stylesheetFile, out string imageElement, bool messageOutput)
        {
            MethodName = "GetDocumentTypes";

            // This local table is the one filled and read; the field of the same name is not used
            // here.
            DataTable dt_DocumentType = new DataTable();
            stylesheetFile = string.Empty;
            imageElement = string.Empty;

            string errorMessage = string.Empty;

            try
            {
                TraceIt = "Get Doctypes";
                errorMessage = handler.SQLHandler_SelectDocTypes(sqlServerName, databaseName, nameSpaceName, rootNodeName, ledgerName, out dt_DocumentType);

                if (errorMessage == "")
                {
                    TraceIt = "Get DataRow";
                    // Only the first matching row is used; an empty table throws and is reported
                    // under "Get DataRow".
                    DataRow rDr = dt_DocumentType.Rows[0];

                    TraceIt = "Get StyleSheet";
                    stylesheetFile = rDr["StylesheetFile"].ToString();
                    if (stylesheetFile != "")
                    {
                        TraceIt = "Get XsltFile";
                        // The application's physical path is joined with "\xlst\"; for example,
                        // path "C:\app" and file "a.xslt" give "C:\app\xlst\a.xslt".
                        stylesheetFile = Request.PhysicalApplicationPath + @"\xlst\" + stylesheetFile;
                    }
                    else
                    {
                        // An empty stylesheet stays "", so TransformXmlDocument renders nothing
                        // and the user is pointed to the original XML instead.
                        if (messageOutput)
                        {
                            panMessage.Visible = true;
                            lblMessage.Text = "Stylesheet for <b>" + doc_Root + "</b> er ikke registreret. Tryk på <u><b>Original XML...</b></u> for at se dokumentet.<br><br>" + lblMessage.Text;
                        }
                    }

                    TraceIt = "Get ImageElementName";
                    // Read even when the stylesheet is missing, so attachments are still listed
                    // for documents that have no rendering.
                    imageElement = rDr["ImageElement"].ToString();
                }

            }
            catch (Exception e)
            {
                errorMessage = handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message);
            }

            return errorMessage;
        }
        
        private void TransformXmlDocument()
        {
            MethodName = "TransformXmlDocument";
            
            try
            {
                // Without a stylesheet nothing is rendered, and the page shows only the links and
                // trees.
                if (typ_XsltFileName != "")
                {
                    //MemoryStreams
                    MemoryStream inputStream = new MemoryStream(xmlDocString.Length);
                    MemoryStream outputStream = new MemoryStream();

                    //XmlDocuments
                    XslCompiledTransform xslt = new XslCompiledTransform();

                    TraceIt = "Create InputMemoryStream";
                    // Writes the UTF-8 bytes of xmlDocString; the stream starts sized by character
                    // count and grows if the byte count is larger.
                    inputStream.Write(System.Text.Encoding.UTF8.GetBytes(xmlDocString), 0, System.Text.Encoding.UTF8.GetByteCount(xmlDocString));
                    inputStream.Position = 0;

                    TraceIt = "Create XPathDocument";
                    XPathDocument xpathDoc = new XPathDocument(inputStream);


                    TraceIt = "Xslt Settings";
                    // The document() function, embedded script blocks and a URL resolver are all
                    // enabled, so stylesheets may load further files and contain script.
                    XsltSettings xsltSetting = new XsltSettings();
                    xsltSetting.EnableDocumentFunction = true;
                    xsltSetting.EnableScript = true;

                    TraceIt = "XmlResolver";
                    XmlResolver resolver = new XmlUrlResolver();

                    TraceIt = "Load Xslt file";
                    xslt.Load(typ_XsltFileName, xsltSetting, resolver);

                    TraceIt = "Transform";
                    // The transform reads xmlDoc through an XmlNodeReader and writes the bytes
                    // into outputStream.
                    xslt.Transform(new XmlNodeReader(xmlDoc),null, outputStream);

                    TraceIt = "Create OutputReader";
                    outputStream.Position = 0;
                    // The output is decoded with the system default encoding, and the stream is
                    // rewound first so the read starts at the beginning.
                    StreamReader outputReader = new StreamReader(outputStream, System.Text.Encoding.Default);

                    TraceIt = "ParseControl";
                    // The transform output is parsed as ASP.NET markup, so it may contain server
                    // controls, and the result is appended to the form.
                    Control c = Page.ParseControl(outputReader.ReadToEnd());
                    Page.FindControl("frmElektroniskArkiv").Controls.Add(c);
                }
            }
            catch (Exception e)
            {
                panMessage.Visible = true;
                // Errors here are shown but not put in rString; the text includes the inner
                // exception message and the full exception with its stack trace.
                lblMessage.Text += "Error Message: <br>" + handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message + (e.InnerException != null ? e.InnerException.Message : "") + e.ToString());
            }
        }

        /// <summary>
        /// For each node matched by the type's XPath, decodes its base64 content, stores the bytes
        /// in the session under "id_n" and adds a link node to the attachment tree.
        /// </summary>
        private void FindEmbeddedDocuments()
        {
            MethodName = "FindEmbeddedDocuments";

            int imageNum = 0;
            string nodePath = "";
            string requestID = "";
            string requestMimeCode = "";
            string navigateUrl = "";

            string rDocRootNodeName = string.Empty;
            string rDocNameSpaceName = string.Empty;
            string rDocInformationMessages = string.Empty;

            string rDocTypeStylesheetFile = string.Empty;
            string rDocTypeImageName = string.Empty;
            string rDocTypeMessages = string.Empty;

            bool canImportBeviser = true;

            try
            {
                // An empty XPath means this type has no attachments, so the tree is left
                // untouched.
                if (typ_Xpath != "")
                {
                    TraceIt += "/nodelist";
                    // The XPath is evaluated with the document element as its context node.
                    XmlNodeList nodelist = xmlDoc.DocumentElement.SelectNodes(typ_Xpath);

                    TraceIt += "/foreach";
                    foreach (XmlNode node in nodelist)
                    {
                        requestMimeCode = "";

                        TraceIt += "/ParentNode.ParentNode";
                        nodePath = "";
                        // The label is "grandparent/parent"; for a node inside <B> inside <A> it
                        // reads "A/B", and only the parent name is used when there is no
                        // grandparent.
                        if (node.ParentNode.ParentNode != null)
                        {
                            TraceIt += "/ParentNode.ParentNode.Name";
                            nodePath = node.ParentNode.ParentNode.Name + "/";
                        }

                        TraceIt += "/ParentNode.Name";
                        nodePath += node.ParentNode.Name;

                        // The mimeCode attribute is optional; without it the link falls back to
                        // image/tiff below.
                        if (node.Attributes["mimeCode"] != null)
                        {
                            TraceIt += "/Attributes-mimecode";
                            requestMimeCode = node.Attributes["mimeCode"].Value;
                        }

                        // Every matched node is numbered from 1, including empty ones, so IDs
                        // follow node order.
                        imageNum = imageNum + 1;

                        //TreeView
                        TreeNode treeNodeTiff = new TreeNode(nodePath);

                        //TreeView navigation
                        TraceIt += "/ToolTip eName";
                        treeNodeTiff.ToolTip = "Vis " + nodePath + " dokumentet.";

                        //Tiff.. Needs conversion
                        TraceIt += "/Convert From Base64";
                        byte[] rTiff = null;

                        //Check if Content is not null
                        if (!String.IsNullOrEmpty(node.InnerText))
                            rTiff = Convert.FromBase64String(node.InnerText);

                        TraceIt += "/Get Id";
                        // For example, req_Id "4711" and the third matched node give "4711_3",
                        // which IsEmbeddedRequestID recognises when the link is opened.
                        requestID = req_Id + "_" + imageNum.ToString();

                        TraceIt += "/Set NavigateUrl";
                        if (requestMimeCode == "")
                        {
                            requestMimeCode = "image/tiff";
                        }

                        // A text/xml attachment, compared case-insensitively, links back to this
                        // page only if it parses, has a root and namespace, and has a registered
                        // type with both stylesheet and image element; any failed check switches
                        // it to ShowImage as image/tiff.
                        if (requestMimeCode.ToLower() == "text/xml" && rTiff != null)
                        {
                            TraceIt += "/mimeCode = text/xml";

                            canImportBeviser = true;
                            rDocInformationMessages = string.Empty;

                            XmlDocument xmlDocBeviser = new XmlDocument();
                            try
                            {
                                xmlDocBeviser.Load(ConvertByteArrayToMemoryStream(rTiff));
                            }
                            catch
                            {
                                canImportBeviser = false;
                                requestMimeCode = "image/tiff";
                            }

                            //Get Document information
                            rDocRootNodeName= string.Empty;
                            rDocNameSpaceName = string.Empty;
                            rDocInformationMessages = string.Empty;
                            if (canImportBeviser)
                            {
                                // GetDocInformation and GetDocumentTypes reset MethodName and
                                // TraceIt, so later "/..." appends in this loop extend their
                                // values.
                                rDocInformationMessages = GetDocInformation(xmlDocBeviser, out rDocRootNodeName, out rDocNameSpaceName);
                                if (!string.IsNullOrEmpty(rDocInformationMessages) || string.IsNullOrEmpty(rDocRootNodeName) || string.IsNullOrEmpty(rDocNameSpaceName))
                                {
                                    canImportBeviser = false;
                                    requestMimeCode = "image/tiff";
                                }
                            }

                            //Get DocType information
                            rDocTypeStylesheetFile = string.Empty;
                            rDocTypeImageName = string.Empty;
                            rDocTypeMessages = string.Empty;

                            if (canImportBeviser)
                            {
                                // Passing false keeps these nested checks from writing stylesheet
                                // messages to the page.
                                rDocTypeMessages = GetDocumentTypes(req_SqlServerName, req_DatabaseName, rDocNameSpaceName, rDocRootNodeName, int_LedgerName, out rDocTypeStylesheetFile, out rDocTypeImageName, false);
                                if (!string.IsNullOrEmpty(rDocTypeMessages) || string.IsNullOrEmpty(rDocTypeStylesheetFile) || string.IsNullOrEmpty(rDocTypeImageName))
                                {
                                    canImportBeviser = false;
                                    requestMimeCode = "image/tiff";
                                }
                            }
                            
                            if (canImportBeviser)
                            {
                                treeNodeTiff.NavigateUrl = "TSElektroniskArkiv.aspx?ID=" + requestID + "&EAN=" + req_EAN;
                            }
                            else
                            {
                                treeNodeTiff.NavigateUrl = "./ShowImage.aspx?Id=" + requestID + "&Type=" + requestMimeCode;
                            }
                        }
                        else
                        {
                            treeNodeTiff.NavigateUrl = "./ShowImage.aspx?Id=" + requestID + "&Type=" + requestMimeCode;
                        }

                        // Attachment links open in a new browser window or tab.
                        treeNodeTiff.Target = "_blank";

                        TraceIt += "/Save in Session";
                        // The value is stored even when null, replacing anything kept earlier
                        // under the same key.
                        Session[requestID] = rTiff;

                        TraceIt += "/ChildNodes.Add";
                        treeNodeImage.ChildNodes.Add(treeNodeTiff);

                        //Make tree leaves underlined
                        tvTiff.LeafNodeStyle.Font.Underline = true;
                    }

                    // With no matches the root is relabelled "(Ingen bilag)" and gets an
                    // explanatory tooltip.
                    if (imageNum == 0)
                    {
                        TraceIt += "/Ingen bilag";
                        treeNodeImage.Text = "(Ingen bilag)";

                        TraceIt += "/ToolTip";
                        tvTiff.ToolTip = "Dokumentet indeholder ingen bilag.";
                    }

                    // A single attachment gets a tooltip that refers to it as the original
                    // attachment.
                    if (imageNum == 1)
                    {
                        TraceIt += "/originale bilag";
                        tvTiff.ToolTip = "Vis det originale bilag.";
                    }

                    TraceIt += "/Nodes.Add";
                    // The tree is rebuilt with just the attachment root and collapsed, so the
                    // links show only after the user expands it.
                    tvTiff.Nodes.Clear();
                    tvTiff.Nodes.Add(treeNodeImage);
                    tvTiff.CollapseAll();
                }
                
            }
            catch (Exception e)
            {
                panMessage.Visible = true;
                // Like the rendering step, this reports with the full exception text and leaves
                // rString unchanged.
                lblMessage.Text += "Error Message: <br>" + handler.ERRORHandler_BuildErrorMessage(ClassName, MethodName, TraceIt, "", e.Message + (e.InnerException != null ? e.InnerException.Message : "") + e.ToString());
            }
        }
    }
}
