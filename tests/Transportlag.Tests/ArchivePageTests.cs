/*
 * Checks the archive web pages against documents written straight into the logging database
 * through Handler. xUnit builds a new instance for every test, so the constructor starts the arkiv
 * app through the shared WebApps fixture before each one. It then inserts an invoice under a new
 * GUID tracking id, plus an ApplicationResponse that names that id. The tests fetch pages with
 * Browser and match the raw HTML. They cover the invoice view with its responses and attachments,
 * the attachment and original-XML downloads, the error texts for an unknown EAN, document or type,
 * and the note for a type without a stylesheet.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using talrenix.dk.Transportlag.TSHandler;
using Xunit;

namespace Transportlag.Tests
{
    // The archive pages served by ./start.sh arkiv, documents logged in its database.
    public class ArchivePageTests : IClassFixture<WebApps>
    {
        private const string Archive = "http://localhost:8081/";
        /// <summary>
        /// The invoice is sent to this EAN and its responses come from it, and pages are requested
        /// with it; the tests expect an error page when any other EAN is given.
        /// </summary>
        private const string Ean = "5798000000001";
        private readonly Handler handler = new Handler();
        private readonly Browser browser = new Browser();
        /// <summary>
        /// New for each test instance, so every test reads only its own rows; the suffixes -AR,
        /// -AR2, -O, _1 and _2 seen below are all derived from it.
        /// </summary>
        private readonly string invoiceId = Guid.NewGuid().ToString();

        public ArchivePageTests(WebApps apps)
        {
            apps.Start("arkiv");
            XmlDocument l_invoice = new XmlDocument();
            l_invoice.Load(TestData.Path("Invoice.xml"));
            XmlDocument l_response = new XmlDocument();
            l_response.Load(TestData.Path("ApplicationResponse.xml"));
            // An empty return means the insert worked; the eighth argument is the text the page
            // later shows after "Error Message:".
            Assert.Equal("", handler.SQLHandler_InsertDocument("localhost", "Logging", invoiceId, "5798000000002", Ean, "Invoice", "", "Valideret med advarsler", l_invoice));
            // The response swaps the two EANs and passes invoiceId as its seventh argument; the
            // invoice page then links to it under the BusinessAccept text asserted in the first
            // test.
            Assert.Equal("", handler.SQLHandler_InsertDocument("localhost", "Logging", invoiceId + "-AR", Ean, "5798000000002", "ApplicationResponse", invoiceId, "", l_response));
        }

        /// <summary>
        /// Returns the href of the first anchor whose text is exactly the given text, followed by
        /// '&lt;'. Other attributes may follow href, and the text is escaped, so "Original XML..."
        /// matches literally. For example, &lt;a href="x.aspx"
        /// class="c"&gt;BusinessAccept&lt;/a&gt; gives "x.aspx". With no match the result is "".
        /// </summary>
        private static string Link(string page, string text)
        {
            return Regex.Match(page, "href=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "<").Groups[1].Value;
        }

        [Fact]
        public void Archive_ShowsTheInvoiceWithItsResponsesAndAttachments()
        {
            // A second response whose response code holds escaped markup; its row is inserted
            // before the page is fetched so that it is listed on it.
            handler.SQLHandler_InsertDocument("localhost", "Logging", invoiceId + "-AR2", Ean, "5798000000002", "ApplicationResponse", invoiceId, "",
                TestData.Xml("<ApplicationResponse xmlns:cbc='urn:cbc'><cbc:ResponseCode>Afvist &lt;i&gt;pris&lt;/i&gt;</cbc:ResponseCode></ApplicationResponse>"));
            string l_page = browser.Get(Archive + "TSElektroniskArkiv.aspx?ID=" + invoiceId + "&EAN=" + Ean);

            // a response code is shown as text, markup and all
            Assert.Contains(">Afvist &lt;i&gt;pris&lt;/i&gt;</a>", browser.Raw);
            Assert.Contains(">Dokumenttype: Invoice<", l_page);
            Assert.Contains("Error Message: <br>Valideret med advarsler", l_page);
            // INV-1001 is the invoice's cbc:ID, which the original XML below also contains; the
            // heading and the Kontorstol cell show that the invoice was rendered rather than shown
            // raw.
            Assert.Contains("<h2>Faktura INV-1001</h2>", l_page);
            Assert.Contains("<td>Kontorstol</td>", l_page);
            Assert.Equal("TSElektroniskArkiv.aspx?ID=" + invoiceId + "-AR&EAN=" + Ean, Link(l_page, "BusinessAccept"));
            // Collects every attachment link in page order, and exactly two are expected. The
            // first is binary: it goes to ShowImage with the id suffix _1 and its MIME type. The
            // second is an embedded document: it opens as an archive page with the suffix _2.
            string[] l_attachments = Regex.Matches(l_page, "href=\"([^\"]*)\"[^>]*>cac:AdditionalDocumentReference/cac:Attachment<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "./ShowImage.aspx?Id=" + invoiceId + "_1&Type=application/pdf", "TSElektroniskArkiv.aspx?ID=" + invoiceId + "_2&EAN=" + Ean }, l_attachments);

            // The binary attachment with its MIME type, and the original XML.
            byte[] l_pdf = browser.GetBytes(Archive + l_attachments[0]);
            Assert.Equal("application/pdf", browser.ContentType);
            Assert.StartsWith("%PDF-1.4", System.Text.Encoding.ASCII.GetString(l_pdf));
            // The URL is taken from the link on the invoice page, so the test also checks that
            // this link exists.
            string l_xml = browser.Get(Archive + Link(l_page, "Original XML..."));
            Assert.Equal("text/xml", browser.ContentType);
            Assert.Contains("<cbc:ID>INV-1001</cbc:ID>", l_xml);

            // The embedded invoice as an archive page of its own.
            string l_embedded = browser.Get(Archive + l_attachments[1]);
            // The embedded invoice has neither attachments nor responses of its own, so both
            // placeholders appear.
            Assert.Contains("<h2>Faktura EMB-7</h2>", l_embedded);
            Assert.Contains(">(Ingen bilag)<", l_embedded);
            Assert.Contains(">(Ingen Retursvar)<", l_embedded);
        }

        [Fact]
        public void ShowImage_WithoutTheSessionItemSaysThereIsNoAttachment()
        {
            // Uses a new Browser that has opened no archive page, whereas the first test fetches
            // this same link on its own browser right after loading the archive page.
            Assert.Equal("Intet bilag er vedlagt, elementet er tomt.", new Browser().Get(Archive + "ShowImage.aspx?Id=" + invoiceId + "_1&Type=application/pdf"));
        }

        [Fact]
        public void Archive_ExplainsUnknownEanDocumentAndType()
        {
            // The document exists, but under another EAN the page fails in GetIntValues and
            // renders no heading.
            string l_page = browser.Get(Archive + "TSElektroniskArkiv.aspx?ID=" + invoiceId + "&EAN=1111111111111");
            Assert.Contains("TSElektroniskArkiv.GetIntValues. TraceIt=DataRow.", l_page);
            Assert.DoesNotContain("<h2>", l_page);

            // An id with no row gives the error from SQLHandler_SelectDocument.
            l_page = browser.Get(Archive + "TSElektroniskArkiv.aspx?ID=no-such-document&EAN=" + Ean);
            Assert.Contains("Error. TSHandler.Handler.SQLHandler_SelectDocument: TraceIt=DataRow ", l_page);

            // The row exists, but its type ApplicationResponse is not in the type table, so only
            // the raw XML is offered.
            l_page = browser.Get(Archive + "TSElektroniskArkiv.aspx?ID=" + invoiceId + "-AR&EAN=" + Ean);
            Assert.Contains("Dokumenttypen <b>ApplicationResponse</b> er ikke registreret. Tryk på <u><b>Original XML...</b></u> for at se dokumentet.", l_page);
        }

        [Fact]
        public void Archive_SaysWhenTheDocumentTypeHasNoStylesheet()
        {
            // A namespace that is new on each run keeps this type row apart from rows left by
            // earlier runs.
            string l_namespace = "urn:transportlag:test:" + invoiceId;
            // The last two values are empty strings; with this row in place, the page reports that
            // Order has no stylesheet.
            SqlStandIn.Query("localhost", "INSERT INTO [CRONUS$NS TS Document Type] VALUES ('" + l_namespace + "', 'Order', '', '')");
            // The Order root uses the namespace from the row just inserted.
            handler.SQLHandler_InsertDocument("localhost", "Logging", invoiceId + "-O", "5798000000002", Ean, "Order", "", "", TestData.Xml("<Order xmlns='" + l_namespace + "'><ID>O-1</ID></Order>"));

            string l_page = browser.Get(Archive + "TSElektroniskArkiv.aspx?ID=" + invoiceId + "-O&EAN=" + Ean);
            Assert.Contains("Stylesheet for <b>Order</b> er ikke registreret. Tryk på <u><b>Original XML...</b></u> for at se dokumentet.", l_page);
        }
    }
}
