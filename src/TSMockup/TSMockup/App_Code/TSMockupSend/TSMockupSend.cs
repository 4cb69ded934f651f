/*
 * Exposes a SOAP web method that reads routing values from an input-parameter XML document, parses
 * the posted document text, and writes that text to a file in the application's SendDocuments
 * folder. The file name is built from the root lookup and the routing values. Each step appends a
 * label to sd_StackTrace before it runs, so an error message shows how far the method got. The
 * method returns an empty string on success and an error message otherwise, and it catches
 * exceptions instead of throwing them to the caller.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;


namespace talrenix.dk.Transportlag.TSSendController
{
	[WebService(Namespace = "http://talrenix.dk.Transportlag.TSSendController/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	public class TSMockupSend : System.Web.Services.WebService
	{
		[WebMethod(Description = "<b>Send</b> the document to the SendDocument folder.")]
		public string SendDocumentToEndpoint(XmlDocument inputParameter, string TheDocument)
		{
			string staEANNumber = "";
			string endEANNumber = "";
			string trackingId;
			string doctype;
			string sd_StackTrace = "";
			string sd_FileName = "";
			string writeError;
			string result = "";
			XmlDocument xIn = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities that
			// TheDocument refers to.
			xIn.XmlResolver = null;

			talrenix.dk.Transportlag.TSHandler.Handler th = new talrenix.dk.Transportlag.TSHandler.Handler();
			try
			{
				// Get InputParameters
				sd_StackTrace = "Get InputParameters";
				staEANNumber = th.XMLHandler_GetInfo(inputParameter, "Node", "FromEANNumber");
				endEANNumber = th.XMLHandler_GetInfo(inputParameter, "Node", "ToEANNumber");
				trackingId = th.XMLHandler_GetInfo(inputParameter, "Node", "TrackingId");
				doctype = th.XMLHandler_GetInfo(inputParameter, "Node", "Type");

				// Load Document
				sd_StackTrace += "/Load Document";
				// This parse checks that TheDocument is well-formed and feeds the root lookup. The
				// file written below is the original string, not this parsed copy.
				xIn.LoadXml(TheDocument);

				// Get Root
				sd_StackTrace += "/Get Root";
				string rootNamespace = th.XMLHandler_GetInfo(xIn, "root", "");

				// Create file in the SendDocuments folder
				sd_StackTrace += "/Create File";
				// Slashes and backslashes in the joined name parts become underscores, so values
				// such as a tracking id cannot add directory levels. For example, doctype "a/b"
				// becomes "a_b".
				sd_FileName = Server.MapPath("SendDocuments") + @"\\";

				// Write File, its name kept inside the folder
				sd_FileName = sd_FileName + (rootNamespace + "_" + doctype + "_From_" + staEANNumber + "_To_" + endEANNumber + "_" + trackingId).Replace('/', '_').Replace('\\', '_') + ".xml";
				sd_StackTrace += "/Write File";
				writeError = th.FILEHandler_Write(TheDocument, sd_FileName);
				// FILEHandler_Write reports success with an empty string. Any other value goes
				// into the error result together with the step trace.
				if (writeError != "")
				{
					result = th.ERRORHandler_ErrorMessage("TSMockupSend", "SendDocumentToEndpoint WriteError:",
						sd_StackTrace, writeError);
				}
			}
			catch (Exception ex)
			{
				// The file name is added to show which file was targeted. It is still empty if the
				// failure happened before the name was built.
				result = th.ERRORHandler_ErrorMessage("TSMockupSend", "SendDocumentToEndpoint Exception:",
					sd_StackTrace, ex.Message + " sd_FileName:" + sd_FileName);
			}

			th = null;

			return result;
		}
	}
}
