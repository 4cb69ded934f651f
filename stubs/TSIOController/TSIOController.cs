// Stand-in for the IO controller service (TSIOController.asmx) that the TSMockup bench calls:
// the two methods its proxy uses. ReceiveDocument logs the document in tblDocument;
// SendDocument hands it to the send service at ToEndpoint.
using System;
using System.Web.Services;
using System.Xml;
using talrenix.dk.Transportlag.TSHandler;

namespace talrenix.dk.Transportlag.TSIOController
{
    [WebService(Namespace = "http://talrenix.dk.Transportlag.TSIOController/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class TSIOController : WebService
    {
        private string ClassName = "TSIOController";
        private Handler handler = new Handler();

        [WebMethod]
        public XmlDocument ReceiveDocument(XmlDocument inputParameter, string TheDocument)
        {
            string TraceIt = "Get InputParameter";
            try
            {
                string l_sqlServerName = handler.XMLHandler_GetInfo(inputParameter, "Node", "SqlServerName");
                string l_databaseName = handler.XMLHandler_GetInfo(inputParameter, "Node", "DatabaseName");
                string l_trackingId = handler.XMLHandler_GetInfo(inputParameter, "Node", "TrackingId");

                TraceIt += "/Load Document";
                XmlDocument l_document = new XmlDocument();
                l_document.XmlResolver = null;
                l_document.LoadXml(TheDocument);

                TraceIt += "/Insert Document";
                string l_error = handler.SQLHandler_InsertDocument(l_sqlServerName, l_databaseName, l_trackingId,
                    handler.XMLHandler_GetInfo(inputParameter, "Node", "FromEANNumber"), handler.XMLHandler_GetInfo(inputParameter, "Node", "ToEANNumber"),
                    handler.XMLHandler_GetInfo(l_document, "root", ""), "", "", l_document);
                return Answer("ReceiveDocument", TraceIt, l_error, l_trackingId);
            }
            catch (Exception ex)
            {
                return Answer("ReceiveDocument", TraceIt, ex.Message, "");
            }
        }

        [WebMethod]
        public XmlDocument SendDocument(XmlDocument inputParameter, XmlDocument TheDocument)
        {
            string TraceIt = "Get InputParameter";
            try
            {
                string l_trackingId = Guid.NewGuid().ToString();
                XmlDocument l_sendParameter = new XmlDocument();
                l_sendParameter.LoadXml("<TSRoot><FromEANNumber /><ToEANNumber /><Type /><TrackingId /></TSRoot>");
                l_sendParameter.DocumentElement["FromEANNumber"].InnerText = handler.XMLHandler_GetInfo(inputParameter, "Node", "FromEANNumber");
                l_sendParameter.DocumentElement["ToEANNumber"].InnerText = handler.XMLHandler_GetInfo(inputParameter, "Node", "ToEANNumber");
                l_sendParameter.DocumentElement["Type"].InnerText = handler.XMLHandler_GetInfo(TheDocument, "root", "");
                l_sendParameter.DocumentElement["TrackingId"].InnerText = l_trackingId;

                TraceIt += "/SendDocumentToEndpoint";
                talrenix.dk.Transportlag.TSSendController.TSSendController l_sendController = new talrenix.dk.Transportlag.TSSendController.TSSendController();
                l_sendController.Url = handler.XMLHandler_GetInfo(inputParameter, "Node", "ToEndpoint");
                return Answer("SendDocument", TraceIt, l_sendController.SendDocumentToEndpoint(l_sendParameter, TheDocument.OuterXml), l_trackingId);
            }
            catch (Exception ex)
            {
                return Answer("SendDocument", TraceIt, ex.Message, "");
            }
        }

        // TSRoot with Status OK and the TrackingId, or Status ERROR with the message.
        private XmlDocument Answer(string methodName, string TraceIt, string errorMessage, string trackingId)
        {
            XmlDocument l_answer = new XmlDocument();
            if (errorMessage != "")
            {
                l_answer.LoadXml(handler.ERRORHandler_BuildErrorMessage(ClassName, methodName, TraceIt, "", errorMessage));
            }
            else
            {
                l_answer.LoadXml("<TSRoot><Status>OK</Status><TrackingId>" + handler.MakeXmlText(trackingId) + "</TrackingId></TSRoot>");
            }
            return l_answer;
        }
    }
}
