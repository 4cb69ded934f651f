/*
 * Drives the TSMockup web bench through Browser after the WebApps fixture starts the mockup apps,
 * posting forms as the page's buttons and dropdown postbacks would. Box reads results from the
 * page's text areas. Effects are checked in the Logging database through Handler, on the archive
 * page, and in files the send service writes to its SendDocuments folder, which the send test
 * deletes again. Within a test one Browser carries the page between requests, so a later submit
 * keeps choices made by an earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using talrenix.dk.Transportlag.TSHandler;
using Xunit;

namespace Transportlag.Tests
{
    // The bench served by ./start.sh mockup, with the IO controller stand-in and TSMockupSend.
    public class MockupPageTests : IClassFixture<WebApps>
    {
        private const string Bench = "http://localhost:8082/TSMockup.aspx";
        private readonly Browser browser = new Browser();
        private readonly string invoice = File.ReadAllText(TestData.Path("Invoice.xml"));
        private readonly WebApps apps;

        public MockupPageTests(WebApps apps)
        {
            this.apps = apps;
            // xUnit builds the class for each test, so Start runs before every test on the shared
            // fixture.
            apps.Start("mockup");
        }

        /// <summary>
        /// Returns the text inside the textarea with the given id. The match allows an optional
        /// line break and tab after the opening tag and runs lazily to the first closing tag across
        /// lines. It returns "" when there is no match.
        /// </summary>
        private static string Box(string page, string id)
        {
            return Regex.Match(page, "id=\"" + id + "\"[^>]*>\\r?\\n?\\t?(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value;
        }

        [Fact]
        public void Bench_FillsItsListsAndKeepsTheChoices()
        {
            string l_page = browser.Get(Bench);
            Assert.Contains("<option value=\"IO controller (127.0.0.1)\"", l_page);
            Assert.Contains("<option value=\"TSMockupSend (127.0.0.1)\" webservice=\"http://127.0.0.1:8082/TSMockupSend.asmx\">", l_page);
            Assert.Contains("<option value=\"5798000000003\">", l_page);
            Assert.Contains("value=\"CN=Transportlag Test Endpoint + SERIALNUMBER=CVR:12345678-FID:1001, O=Transportlag Test, C=DK\" name=\"txtCertSubject\"", l_page);

            // Setting __EVENTTARGET mimics a dropdown's auto postback, so the server runs that
            // dropdown's change handler.
            browser.Submit(Bench, new Dictionary<string, string> { { "__EVENTTARGET", "ddlCert" }, { "ddlCert", "Test kunde" } });
            l_page = browser.Submit(Bench, new Dictionary<string, string> { { "__EVENTTARGET", "ddlEANTo" }, { "ddlEANTo", "5798000000002" } });
            // After the Test kunde certificate and then a receiver are chosen, the subject shows
            // the chosen certificate, the receiver EAN fills its box, and the sender stays
            // unchanged.
            Assert.Contains("value=\"CN=Kunde & Co + SERIALNUMBER=CVR:87654321-FID:2002, O=Kunde, C=DK\" name=\"txtCertSubject\"", l_page);
            Assert.Contains("<option selected=\"selected\" value=\"Test kunde\"", l_page);
            Assert.Contains("value=\"5798000000002\" name=\"txtEANTo\"", l_page);
            Assert.Contains("value=\"5798000000001\" name=\"txtEANFrom\"", l_page);
        }

        [Fact]
        public void Copy_BringsAnUploadOrAServerFileIntoTheTextBox()
        {
            browser.Get(Bench);
            // The upload is posted with butCopy, and its content lands in txtXmlDocument with
            // double-quoted attributes.
            string l_page = browser.Submit(Bench, new Dictionary<string, string> { { "butCopy", "Kopier" } }, "upload.xml", "<Order xmlns='urn:test'><ID>U-1</ID></Order>");
            Assert.Equal("<Order xmlns=\"urn:test\"><ID>U-1</ID></Order>", Box(l_page, "txtXmlDocument"));

            // A bare file name is read from the bench's own folder; txtXmlDocument is cleared so
            // only the copied text appears.
            l_page = browser.Submit(Bench, new Dictionary<string, string> { { "butCopy", "Kopier" }, { "txtDocument", "TSMockup.xml" }, { "txtXmlDocument", "" } });
            Assert.Contains("<eannumber number=\"5798000000003\" />", Box(l_page, "txtXmlDocument"));

            // a server path outside the bench's folder is not read
            l_page = browser.Submit(Bench, new Dictionary<string, string> { { "butCopy", "Kopier" }, { "txtDocument", TestData.Path("Invoice.xml") }, { "txtXmlDocument", "" } });
            // The refusal message is shown and the file's content stays out of the text box.
            Assert.Contains("Stien ligger uden for TSMockup mappen", Box(l_page, "txtMessage"));
            Assert.DoesNotContain("INV-1001", Box(l_page, "txtXmlDocument"));
        }

        [Fact]
        public void ReceiveTest_LogsTheDocumentThroughTheIOController()
        {
            // The archive app has to run too, for the archive page check below.
            apps.Start("arkiv");
            browser.Get(Bench);
            // ddlEANFrom and txtEANFrom are both set, so the dropdown and its box agree on the
            // sender.
            string l_result = Box(browser.Submit(Bench, new Dictionary<string, string> { { "butSendTxtbox", "Send tekst" }, { "txtXmlDocument", invoice }, { "ddlEANFrom", "5798000000002" }, { "txtEANFrom", "5798000000002" } }), "txtResult");

            // The tracking id is taken from the result text and used to find the document in the
            // log and the archive.
            string l_trackingId = Regex.Match(l_result, "TrackingId: (\\S+)").Groups[1].Value;
            Assert.EndsWith("<TSRoot xmlns=\"\"><Status>OK</Status><TrackingId>" + l_trackingId + "</TrackingId></TSRoot>", l_result);
            string l_error, l_type;
            XmlDocument l_document;
            Assert.Equal("", new Handler().SQLHandler_SelectDocument("localhost", "Logging", l_trackingId, out l_error, out l_type, out l_document));
            Assert.Equal("Invoice", l_type);
            // The archive page, asked with the tracking id and an EAN number, renders the invoice
            // heading.
            Assert.Contains("<h2>Faktura INV-1001</h2>", new Browser().Get("http://localhost:8081/TSElektroniskArkiv.aspx?ID=" + l_trackingId + "&EAN=5798000000001"));

            // the uploaded file itself is sent
            l_result = Box(browser.Submit(Bench, new Dictionary<string, string> { { "butSendFile", "Send fil" } }, "upload.xml", invoice), "txtResult");
            // Send fil posts the uploaded file itself; the result names it and reports OK.
            Assert.Contains("File upload.xml sendt.", l_result);
            Assert.Contains("<Status>OK</Status>", l_result);
        }

        [Fact]
        public void SendTest_HandsTheDocumentToTheChosenSendService()
        {
            browser.Get(Bench);
            // Choosing TSMockupSend as endpoint routes the send to that service, which writes the
            // document to SendDocuments.
            browser.Submit(Bench, new Dictionary<string, string> { { "__EVENTTARGET", "ddlEndPoint" }, { "ddlEndPoint", "TSMockupSend (127.0.0.1)" } });
            string l_result = Box(browser.Submit(Bench, new Dictionary<string, string> { { "butSendTxtbox", "Send tekst" }, { "txtXmlDocument", invoice }, { "RadioButtonList1", "Send test (SendDocument)" }, { "txtEANTo", "5798000000003" } }), "txtResult");

            // The tracking id comes from the OK reply at the end of the result.
            string l_trackingId = Regex.Match(l_result, "<TSRoot xmlns=\"\"><Status>OK</Status><TrackingId>(.+)</TrackingId></TSRoot>$").Groups[1].Value;
            // The file name joins document and type, sender and receiver EAN and tracking id.
            string l_sent = Path.Combine(TestData.RepositoryRoot(), "src", "TSMockup", "TSMockup", "SendDocuments", "Invoice_Invoice_From_5798000000001_To_5798000000003_" + l_trackingId + ".xml");
            Assert.True(File.Exists(l_sent), l_result);
            Assert.Contains("<cbc:ID>INV-1001</cbc:ID>", File.ReadAllText(l_sent));
            // Deleted so the folder does not keep test files between runs.
            File.Delete(l_sent);

            // a type with a path separator stays one file name in SendDocuments
            browser.Get("http://localhost:8082/TSMockupSend.asmx", "application/soap+xml; charset=utf-8", System.Text.Encoding.UTF8.GetBytes("<s:Envelope xmlns:s='http://www.w3.org/2003/05/soap-envelope'><s:Body>" +
                "<SendDocumentToEndpoint xmlns='http://talrenix.dk.Transportlag.TSSendController/'><inputParameter><TSRoot><FromEANNumber>1</FromEANNumber><ToEANNumber>2</ToEANNumber>" +
                "<Type>OIOUBL/Invoice</Type><TrackingId>" + l_trackingId + "</TrackingId></TSRoot></inputParameter><TheDocument>&lt;Invoice /&gt;</TheDocument></SendDocumentToEndpoint></s:Body></s:Envelope>"));
            // The slash in OIOUBL/Invoice becomes an underscore, so the file lands directly in
            // SendDocuments.
            l_sent = Path.Combine(Path.GetDirectoryName(l_sent), "Invoice_OIOUBL_Invoice_From_1_To_2_" + l_trackingId + ".xml");
            // The raw reply serves as the failure message.
            Assert.True(File.Exists(l_sent), browser.Raw);
            File.Delete(l_sent);
        }

        [Fact]
        public void SendDocument_ListsTheMissingFields()
        {
            browser.Get(Bench);
            string l_page = browser.Submit(Bench, new Dictionary<string, string> { { "butSendFile", "Send fil" }, { "txtEANFrom", "" }, { "txtEANTo", "" } });
            // With both EAN boxes empty and no document, one message lists all three missing
            // fields, each line ending in \n.
            Assert.Equal("SendDocument fejl: \n\nFra EAN nummer er ikke udfyldt.\nTil EAN nummer er ikke udfyldt.\nDokumentet er ikke udfyldt.\n", Box(l_page, "txtMessage"));
        }
    }
}
