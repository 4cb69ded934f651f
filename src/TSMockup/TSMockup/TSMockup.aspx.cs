/*
 * Code-behind for a test page that sends an XML document to a remote IO controller web service and
 * shows the reply. On first load it fills dropdowns for controllers, endpoints, certificates and
 * EAN numbers from TSMockup.xml, and stores the dropdown objects and selected indexes in Session
 * so that postbacks can restore them. Selection handlers keep the indexes and textboxes in step,
 * and butCopy loads a file into the XML textbox. Both send buttons call SendDocument, which
 * validates the fields and builds an input-parameter document. Depending on the first radio
 * option, it then calls either ReceiveDocument or SendDocument on the proxy.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ns = System.Xml;
using System.Xml;


namespace TSMockup
{
	public partial class TSMockup : System.Web.UI.Page
	{  
		/// <summary>
		/// SOAP proxy whose Url is set to the chosen controller's targetURI before each call. Each
		/// request gets a new page instance and so a new proxy.
		/// </summary>
		talrenix.dk.Transportlag.TSIOController.TSIOController ioc = new talrenix.dk.Transportlag.TSIOController.TSIOController();

		/// <summary>
		/// The document last loaded for sending or copying, kept across postbacks in
		/// Session["xDoc"].
		/// </summary>
		ns.XmlDocument xDoc;
		/// <summary>
		/// Input-parameter document that SendDocument builds from the form and the selected list
		/// entries.
		/// </summary>
		ns.XmlDocument iDoc;
		/// <summary>
		/// Selected indexes into ddlIOC, ddlEndPoint and ddlCert. Page fields reset on every
		/// request, so these are stored in Session as strings and parsed back.
		/// </summary>
		int intIOC;
		int intEndPoint;
		int intCert;

		/// <summary>
		/// Trail of step labels built during SendDocument and shown in its exception message.
		/// </summary>
		string TraceIt = "";

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Load the xml-file
				ns.XmlDocument xDocument = new ns.XmlDocument();
				// Every matched element must carry each attribute read below. Otherwise
				// GetNamedItem returns null and reading .Value throws.
				xDocument.Load(Server.MapPath("TSMockup.xml"));

				// Get <IOController> list
				ns.XmlNodeList nodeList = null;
				// Matching on name() finds unprefixed elements at any depth, whatever default
				// namespace the file declares.
				nodeList = xDocument.SelectNodes("//*[name()='iocontroler']");
				ddlIOC.Items.Clear();
				foreach (ns.XmlNode node in nodeList)
				{
					ListItem li = new ListItem(node.Attributes.GetNamedItem("name").Value);
					li.Attributes.Add("sqlserverName", node.Attributes.GetNamedItem("sqlserverName").Value);
					li.Attributes.Add("dbName", node.Attributes.GetNamedItem("dbName").Value);
					li.Attributes.Add("targetURI", node.Attributes.GetNamedItem("targetURI").Value);
					ddlIOC.Items.Add(li);
				}
				// The control itself is stored so that postbacks can reach its items' custom
				// attributes, which ListItem does not keep in view state.
				Session["ddlIOC"] = ddlIOC;
				// intIOC is still 0 here, so the first controller is the default.
				Session["intIOC"] = intIOC.ToString();

				// Get <endpoint> list
				nodeList = xDocument.SelectNodes("//*[name()='endpoint']");
				ddlEndPoint.Items.Clear();
				foreach (ns.XmlNode node in nodeList)
				{
					ListItem li = new ListItem(node.Attributes.GetNamedItem("name").Value);
					li.Attributes.Add("webservice", node.Attributes.GetNamedItem("webservice").Value);
					ddlEndPoint.Items.Add(li);
				}
				Session["ddlEndPoint"] = ddlEndPoint;
				Session["intEndPoint"] = intEndPoint.ToString();

				// Get <certificate> list
				nodeList = xDocument.SelectNodes("//*[name()='certificate']");
				ddlCert.Items.Clear();
				foreach (ns.XmlNode node in nodeList)
				{
					ListItem li = new ListItem(node.Attributes.GetNamedItem("name").Value);
					li.Attributes.Add("subject", node.Attributes.GetNamedItem("subject").Value);
					ddlCert.Items.Add(li);
				}
				Session["ddlCert"] = ddlCert;
				Session["intCert"] = intCert.ToString();

				// Seeds the subject from the first certificate. If there are no certificate
				// elements, Items[0] throws.
				txtCertSubject.Text = ddlCert.Items[0].Attributes["subject"];

				// Get <eannumber> list
				{
					nodeList = xDocument.SelectNodes("//*[name()='eannumber']");
					ddlEANFrom.Items.Clear();
					ddlEANTo.Items.Clear();
					foreach (ns.XmlNode node in nodeList)
					{
						ListItem li = new ListItem(node.Attributes.GetNamedItem("number").Value);
						ddlEANFrom.Items.Add(li);
						// The same ListItem object goes into both lists.
						ddlEANTo.Items.Add(li);
					}
					txtEANFrom.Text = ddlEANFrom.Items[0].Text;
					txtEANTo.Text = ddlEANTo.Items[0].Text;

					// Saved so that a postback arriving with an empty textbox can fall back to
					// these values.
					Session["txtDocument"] = txtDocument.Text;
					Session["txtXmlDocument"] = txtXmlDocument.Text;
				}
			}
			else
			{
				// Points the fields at the stored controls, so the handlers can read item
				// attributes such as targetURI and sqlserverName.
				ddlIOC = (DropDownList)Session["ddlIOC"];
				intIOC = Convert.ToInt32((string)Session["intIOC"]);
				ddlEndPoint = (DropDownList)Session["ddlEndPoint"];
				intEndPoint = Convert.ToInt32((string)Session["intEndPoint"]);
				ddlCert = (DropDownList)Session["ddlCert"];
				intCert = Convert.ToInt32((string)Session["intCert"]);

				if (txtDocument.Text == "")
				{
					txtDocument.Text = (string)Session["txtDocument"];
				}
				if (txtXmlDocument.Text == "")
				{
					txtXmlDocument.Text = (string)Session["txtXmlDocument"];
				}
			}

			// These fallbacks repeat the restore for anything still unset. An index of 0 cannot be
			// told apart from unset, so it is simply read again from Session.
			if (xDoc == null)
			{
				xDoc = (ns.XmlDocument)Session["xDoc"];
			}

			if (ddlIOC == null)
			{
				ddlIOC = (DropDownList)Session["ddlIOC"];
			}
			if (intIOC == 0)
			{
				intIOC = Convert.ToInt32((string)Session["intIOC"]);
			}
			if (ddlEndPoint == null)
			{
				ddlEndPoint = (DropDownList)Session["ddlEndPoint"];
			}
			if (intEndPoint == 0)
			{
				intEndPoint = Convert.ToInt32((string)Session["intEndPoint"]);
			}
			if (ddlCert == null)
			{
				ddlCert = (DropDownList)Session["ddlCert"];
			}
			if (intCert == 0)
			{
				intCert = Convert.ToInt32((string)Session["intCert"]);
			}

			// Cleared on every load, so only the current click's output is shown.
			txtResult.Text = "";
			return;
		}

		/// <summary>
		/// With true, SendDocument reads the upload or the path in txtDocument. With false, the
		/// button below uses txtXmlDocument.
		/// </summary>
		protected void butSendFile_Click(object sender, EventArgs e)
		{
			SendDocument(true);
		}

		protected void butSendTxtbox_Click(object sender, EventArgs e)
		{
			SendDocument(false);
		}

		protected void butCopy_Click(object sender, EventArgs e)
		{
			panMessage.Visible = false;
			try
			{
				// If there is no upload and txtDocument is empty, xDoc stays empty,
				// DocumentElement is null and the message panel appears.
				xDoc = new ns.XmlDocument();
				xDoc.XmlResolver = null;

				if (fulDocument.HasFile)
				{
					// Only the client file name is shown. The content comes from the posted
					// stream.
					txtDocument.Text = fulDocument.PostedFile.FileName;

					xDoc.Load(fulDocument.PostedFile.InputStream);
				}
				else
					if (txtDocument.Text != "")
					{
						xDoc.Load(BenchPath(txtDocument.Text));
					}

				// Stored even when empty, so later requests see the result of this copy.
				Session["xDoc"] = xDoc;

				if (xDoc.DocumentElement != null)
				{
					txtXmlDocument.Text = xDoc.OuterXml;
					Session["txtXmlDocument"] = txtXmlDocument.Text;
				}
				else
				{
					txtMessage.Text = "Kopi fejl: Dokumentet er ikke udfyldt.";
					panMessage.Visible = true;
				}
			}
			catch (Exception ex)
			{
				txtMessage.Text = "Kopi Exception: " + Environment.NewLine + Environment.NewLine + ex.Message;
				panMessage.Visible = true;
			}
			return;
		}

		protected void ddlIOC_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList ddl = (DropDownList)sender;
			// Only the index is kept. SendDocument reads the attributes from the dropdown held in
			// Session.
			intIOC = ddl.SelectedIndex;
			Session["intIOC"] = intIOC.ToString();
			return;
		}

		protected void ddlEANFrom_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList ddl = (DropDownList)sender;
			// The textbox, not the dropdown, is what SendDocument uses, so a value typed by hand
			// also works.
			txtEANFrom.Text = ddlEANFrom.Items[ddl.SelectedIndex].Text;
			return;
		}

		protected void ddlEANTo_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList ddl = (DropDownList)sender;
			txtEANTo.Text = ddlEANTo.Items[ddl.SelectedIndex].Text;
			return;
		}

		protected void ddlEndPoint_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList ddl = (DropDownList)sender;
			intEndPoint = ddl.SelectedIndex;
			Session["intEndPoint"] = intEndPoint.ToString();
			return;
		}

		protected void ddlCert_SelectedIndexChanged(object sender, EventArgs e)
		{
			DropDownList ddl = (DropDownList)sender;
			// SendDocument reads the subject again from ddlCert by intCert. This textbox is only
			// checked for being non-empty.
			txtCertSubject.Text = ddlCert.Items[ddl.SelectedIndex].Attributes["subject"];
			intCert = ddl.SelectedIndex;
			Session["intCert"] = intCert.ToString();
			return;
		}

		private void SendDocument(bool fromFile)
		{
			// Every missing field is collected before anything is sent, so all problems are
			// reported together. Nothing is called unless the list stays empty.
			string allMessages = "";
			TraceIt = "Start";
			string iDocText = "";

			try
			{
				// Messages...
				TraceIt += "/Check Fields";
				{
					if (txtEANFrom.Text == "")
					{
						allMessages += "Fra EAN nummer er ikke udfyldt." + Environment.NewLine;
					}
					if (txtEANTo.Text == "")
					{
						allMessages += "Til EAN nummer er ikke udfyldt." + Environment.NewLine;
					}
					if (txtCertSubject.Text == "")
					{
						allMessages += "Certifikat emne er ikke udfyldt." + Environment.NewLine;
					}
					if (fromFile)
					{
						if (fulDocument.HasFile)
						{
							// The upload's client file name fills txtDocument, which the emptiness
							// check below then sees.
							txtDocument.Text = fulDocument.PostedFile.FileName;
						}

						if (txtDocument.Text == "")
						{
							allMessages += "Dokumentet er ikke udfyldt." + Environment.NewLine;
						}
					}
					else
					{
						if (txtXmlDocument.Text == "")
						{
							allMessages += "Dokumentet er ikke udfyldt." + Environment.NewLine;
						}
					}
					if (ddlIOC == null)
					{
						ddlIOC = (DropDownList)Session["ddlIOC"];
						if (ddlIOC == null)
						{
							allMessages += "TSIOControler er null." + Environment.NewLine;
						}
					}
					// An index of 0 is read again from Session in case the field was not restored.
					if (intIOC == 0)
						intIOC = Convert.ToInt32((string)Session["intIOC"]);
				}
				if (allMessages == "")
				{
					// TrackingId
					TraceIt += "/GUID";
					string trackingId;
					{
						// A new GUID for each send. The receive branch sends it as TrackingId, and
						// the result text shows it in both modes.
						System.Guid guid = System.Guid.NewGuid();
						trackingId = guid.ToString();
					}

					// EANController - Target findes ud fra TSMockup.xml, via ddlIOC.SelectedIndex.
					TraceIt += "/IOC";
					{
						// Reads targetURI from the dropdown items held in Session.
						ioc.Url = ddlIOC.Items[intIOC].Attributes["targetURI"];
					}

					// Xml-document
					TraceIt += "/xDoc";
					{
						xDoc = new ns.XmlDocument();
						xDoc.XmlResolver = null;

						// The order is the upload first, then a path under the bench folder, then
						// the textbox text.
						if (fromFile && fulDocument.HasFile)
						{
							xDoc.Load(fulDocument.PostedFile.InputStream);
						}
						else if (fromFile)
						{
							xDoc.Load(BenchPath(txtDocument.Text));
						}
						else
						{
							xDoc.LoadXml(txtXmlDocument.Text);
						}

						TraceIt += "/SaveSession";
						Session["xDoc"] = xDoc;
					}

					// tl_ReceiveDocument
					TraceIt += "/inputParm";
					string SqlServerName;
					string DatabaseName;
					string TrackingId;
					string CertificateSubject;
					string ToEndpoint;
					// The first radio item selects the receive test. Any other choice sends
					// through the chosen endpoint.
					if (this.RadioButtonList1.Items[0].Selected)
					{
						// Check at Modtage virker OK
						SqlServerName = ddlIOC.Items[intIOC].Attributes["sqlserverName"];
						DatabaseName = ddlIOC.Items[intIOC].Attributes["dbName"];
						TrackingId = trackingId;
						talrenix.dk.Transportlag.TSHandler.Handler handler = new talrenix.dk.Transportlag.TSHandler.Handler();
						// Subject and EAN values pass through ReplaceXmlEntityReferences before
						// concatenation. Server, database and endpoint values are inserted as they
						// are.
						CertificateSubject = handler.ReplaceXmlEntityReferences(ddlCert.Items[intCert].Attributes["subject"]);

						iDocText = "<TSRoot>" +
							"   <FromEANNumber>" + handler.ReplaceXmlEntityReferences(txtEANFrom.Text) + "</FromEANNumber>" +
							"   <ToEANNumber>" + handler.ReplaceXmlEntityReferences(txtEANTo.Text) + "</ToEANNumber>" +
							"   <SqlServerName>" + SqlServerName + "</SqlServerName>" +
							"   <DatabaseName>" + DatabaseName + "</DatabaseName>" +
							"  <TrackingId>" + TrackingId + "</TrackingId>" +
							"  <CertificateSubject>" + CertificateSubject + "</CertificateSubject></TSRoot>";
					}
					else
					{
						// Check at Send virker OK
						ToEndpoint = ddlEndPoint.Items[intEndPoint].Attributes["webservice"];
						SqlServerName = ddlIOC.Items[intIOC].Attributes["sqlserverName"];
						DatabaseName = ddlIOC.Items[intIOC].Attributes["dbName"];
						talrenix.dk.Transportlag.TSHandler.Handler handler =new talrenix.dk.Transportlag.TSHandler.Handler();
						CertificateSubject = handler.ReplaceXmlEntityReferences(ddlCert.Items[intCert].Attributes["subject"]);

						// The send variant has fixed DocumentId, TableId and InsertExchange
						// values, adds ToEndpoint and an empty RefTrackingId, and has no
						// TrackingId element.
						iDocText = "<TSRoot>" +
							"   <DocumentId>88</DocumentId>" +
							"   <TableId>77</TableId>" +
							"   <InsertExchange>true</InsertExchange>" +
							"   <FromEANNumber>" + handler.ReplaceXmlEntityReferences(txtEANFrom.Text) + "</FromEANNumber>" +
							"   <ToEANNumber>" + handler.ReplaceXmlEntityReferences(txtEANTo.Text) + "</ToEANNumber>" +
							"   <SqlServerName>" + SqlServerName + "</SqlServerName>" +
							"   <DatabaseName>" + DatabaseName + "</DatabaseName>" +
							"   <ToEndpoint>" + ToEndpoint + "</ToEndpoint>" +
							"  <CertificateSubject>" + CertificateSubject + "</CertificateSubject>" +
							"   <RefTrackingId></RefTrackingId></TSRoot>";
					}

					// iDoc
					TraceIt += "/iDoc";
					{
						iDoc = new ns.XmlDocument();
						// If an inserted value breaks the markup, LoadXml throws and the catch
						// reports a TraceIt ending in /iDoc.
						iDoc.LoadXml(iDocText);
					}

					// SendDocument / ReceiveDocument
					TraceIt += "/SendDocument";
					DateTime fr = DateTime.Now;
					ns.XmlNode xOut;
					if (this.RadioButtonList1.Items[0].Selected)
					{
						// ReceiveDocument takes the document as its OuterXml string, while
						// SendDocument takes the XmlDocument node, matching the proxy signatures.
						xOut = ioc.ReceiveDocument(iDoc, xDoc.OuterXml);
					}
					else
					{
						xOut = ioc.SendDocument(iDoc, xDoc);
					}
					// Times only the web service call. The (int) cast truncates, so 2.9 seconds
					// shows as 2.
					TimeSpan timediff = DateTime.Now - fr;

					// Result
					TraceIt += "/Result";
					txtResult.Text = "TSMockup time: " + (int)timediff.TotalSeconds + " sek." + Environment.NewLine + "File " + this.fulDocument.PostedFile.FileName +
					  " sendt." + Environment.NewLine + "TrackingId: " + trackingId + Environment.NewLine + Environment.NewLine + xOut.OuterXml;
				}
				else
				{
					// Validation messages
					txtMessage.Text = "SendDocument fejl: " + Environment.NewLine + Environment.NewLine + allMessages;
					panMessage.Visible = true;
				}
			}
			catch (Exception ex)
			{
				// Fejl
				txtMessage.Text = "SendDocument Exception: " + Environment.NewLine + "TraceIt: " + TraceIt + Environment.NewLine + "Exception: " + ex.Message;
				// TraceIt names the last step reached. For example, Start/Check
				// Fields/GUID/IOC/xDoc means the failure happened while loading the document.
				panMessage.Visible = true;
			}
			return;
		}

		// A server path is read inside the bench's folder only.
		private string BenchPath(string path)
		{
			// Both paths go through GetFullPath, so ".." segments are resolved before the prefix
			// check. With a folder C:\site\, the path ..\x.xml resolves to C:\x.xml, which fails
			// the check and throws.
			string folder = System.IO.Path.GetFullPath(Request.PhysicalApplicationPath);
			string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, path.Replace('\\', System.IO.Path.DirectorySeparatorChar)));
			if (!fullPath.StartsWith(folder))
			{
				throw new Exception("Stien ligger uden for TSMockup mappen: " + path);
			}
			return fullPath;
		}

		protected void txtXmlDocument_TextChanged(object sender, EventArgs e)
		{
			// Keeps the session copy current, so a later postback with an empty box restores the
			// last edit.
			Session["txtXmlDocument"] = txtXmlDocument.Text;
		}
	}
}
