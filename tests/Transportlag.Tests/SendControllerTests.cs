/*
 * Calls the send controller's SendDocumentToEndpoint over raw SOAP 1.2 after the WebApps fixture
 * starts it. Each call passes a TSRoot input that names a receiving endpoint and a certificate
 * subject. Receiver opens a one-shot HTTP listener that records the request body in the received
 * field, so a test can parse what the controller sent once the call returns. Success is an empty
 * result; failures come back as text naming the step reached, which the tests match.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using talrenix.dk.Transportlag.TSHandler;
using Xunit;

namespace Transportlag.Tests
{
    // TSSendController.asmx served by ./start.sh sendcontroller (LDAP, OCSP and test certificates), and ClientProxyContractClient.
    public class SendControllerTests : IClassFixture<WebApps>
    {
        /// <summary>
        /// Subject of the test endpoint's certificate; the revoked case makes its own by replacing
        /// the name and the FID number.
        /// </summary>
        private const string Endpoint = "CN=Transportlag Test Endpoint + SERIALNUMBER=CVR:12345678-FID:1001, O=Transportlag Test, C=DK";
        private readonly string invoice = File.ReadAllText(TestData.Path("Invoice.xml"));
        /// <summary>
        /// Written on the listener task before it replies, so it is set once the controller's call
        /// has returned; xUnit builds a new instance per test, so each test has its own.
        /// </summary>
        private string received;

        public SendControllerTests(WebApps apps)
        {
            apps.Start("sendcontroller");
        }

        // A receiving endpoint: answers one request with a SOAP 1.2 reply, or fails with 500.
        private string Receiver(bool fails)
        {
            // A free port per call keeps listeners apart; HttpListener prefixes must end with a
            // slash.
            string l_url = "http://localhost:" + TestData.FreePort() + "/receiver/";
            HttpListener l_listener = new HttpListener();
            l_listener.Prefixes.Add(l_url);
            l_listener.Start();
            // Serves exactly one request and then stops; the URL is returned at once, before any
            // request arrives.
            Task.Run(() =>
            {
                HttpListenerContext l_context = l_listener.GetContext();
                received = new StreamReader(l_context.Request.InputStream).ReadToEnd();
                byte[] l_reply = Encoding.UTF8.GetBytes(fails ? "Server Error" : "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body /></s:Envelope>");
                l_context.Response.StatusCode = fails ? 500 : 200;
                l_context.Response.KeepAlive = false;
                l_context.Response.ContentType = fails ? "text/plain" : "application/soap+xml; charset=utf-8";
                l_context.Response.OutputStream.Write(l_reply, 0, l_reply.Length);
                l_context.Response.Close();
                l_listener.Stop();
            });
            return l_url;
        }

        // A SOAP 1.2 call to TSSendController.asmx; the answer is SendDocumentToEndpointResult.
        private static string SendDocumentToEndpoint(XmlDocument inputParameter, string theDocument)
        {
            // TheDocument is escaped as element text; a null document leaves the element out,
            // which the controller reports differently from an empty one.
            string l_request = "<s:Envelope xmlns:s='http://www.w3.org/2003/05/soap-envelope'><s:Body><SendDocumentToEndpoint xmlns='http://talrenix.dk.Transportlag.TSSendController/'>" +
                "<inputParameter>" + inputParameter.OuterXml + "</inputParameter>" + (theDocument == null ? "" : "<TheDocument>" + SecurityElement.Escape(theDocument) + "</TheDocument>") +
                "</SendDocumentToEndpoint></s:Body></s:Envelope>";
            Browser l_browser = new Browser();
            l_browser.Get("http://localhost:8083/TSSendController.asmx", "application/soap+xml; charset=utf-8", Encoding.UTF8.GetBytes(l_request));
            // The whole response is parsed and the first result element's text is returned; ""
            // means the send succeeded.
            XmlDocument l_answer = TestData.Xml(l_browser.Raw);
            return l_answer.GetElementsByTagName("SendDocumentToEndpointResult")[0].InnerText;
        }

        /// <summary>
        /// Values are put into the XML unescaped, so they must hold no markup characters; sender,
        /// receiver, type and client serial number are fixed.
        /// </summary>
        private static XmlDocument Input(string toEndpoint, string certificate, string trackingId)
        {
            return TestData.Xml("<TSRoot><FromEANNumber>5798000000001</FromEANNumber><ToEANNumber>5798000000002</ToEANNumber><ToKeyType>EAN</ToKeyType>" +
                "<Type>Invoice</Type><ToEndpoint>" + toEndpoint + "</ToEndpoint><Certificate>" + certificate + "</Certificate>" +
                "<ClientCertificateSerialNo>1003</ClientCertificateSerialNo><TrackingId>" + trackingId + "</TrackingId></TSRoot>");
        }

        [Fact]
        public void SendDocumentToEndpoint_SendsTheDocumentWithIdentifierHeaders()
        {
            string l_trackingId = Guid.NewGuid().ToString();
            Assert.Equal("", SendDocumentToEndpoint(Input(Receiver(false), Endpoint, l_trackingId), invoice));

            // as a WCF receiver reads it: the envelope without Mono's XML declaration
            XmlDocument l_envelope = TestData.Xml(received.Substring(received.IndexOf("?>") + 2));
            string l_from, l_to, l_id;
            // The identifier headers carry sender, receiver and tracking id as GetHeaderInfo reads
            // them.
            Assert.Equal("", new Handler().XMLHandler_GetHeaderInfo(l_envelope, out l_from, out l_to, out l_id));
            Assert.Equal(new[] { "5798000000001", "5798000000002", l_trackingId }, new[] { l_from, l_to, l_id });
            // The body is the envelope's last child, and its first child is the invoice itself.
            XmlNode l_body = l_envelope.DocumentElement.LastChild;
            Assert.Equal("http://www.w3.org/2003/05/soap-envelope", l_body.NamespaceURI);
            Assert.Equal("INV-1001", l_body.FirstChild["cbc:ID"].InnerText);
        }

        [Fact]
        public void SendDocumentToEndpoint_ChecksItsInput()
        {
            // These calls are expected to stop at the document check, so the endpoint on port 1
            // needs no listener.
            Assert.Equal("ERROR - TheDocument is null", SendDocumentToEndpoint(Input("http://localhost:1/", Endpoint, "t"), null));
            Assert.Equal("ERROR - TheDocument is empty", SendDocumentToEndpoint(Input("http://localhost:1/", Endpoint, "t"), ""));
        }

        [Fact]
        public void SendDocumentToEndpoint_RefusesUnknownAndRevokedCertificates()
        {
            // A subject missing from the directory fails at the LDAP lookup step, as the trace
            // shows.
            string l_unknown = SendDocumentToEndpoint(Input("http://localhost:1/", "CN=Nobody + SERIALNUMBER=CVR:12345678-FID:9999, O=Transportlag Test, C=DK", "t"), invoice);
            Assert.StartsWith("TSSendController.SendDocumentToEndpoint - TraceIt=Start/Get InputParameter/Set Endpoint Certificate Subject/LDAP Setttings/Get Endpoint Certificate LDAP/Get Endpoint Certificate OCES - Exception=No certificate in the directory for CN=Nobody", l_unknown);

            // The revoked subject is found in the directory but fails at the OCSP status check.
            string l_revoked = SendDocumentToEndpoint(Input("http://localhost:1/", Endpoint.Replace("Test Endpoint", "Revoked Endpoint").Replace("1001", "1002"), "t"), invoice);
            Assert.Contains("/Check Endpoint OCSP Status - Exception=Certifikatet er spærret", l_revoked);
        }

        [Fact]
        public void SendDocumentToEndpoint_ReportsAReceiverThatFails()
        {
            // A receiver answering 500 makes the send fail; the result starts with the exception
            // type and names the inner send method.
            string l_result = SendDocumentToEndpoint(Input(Receiver(true), Endpoint, "t"), invoice);
            Assert.StartsWith("ExceptionType: ", l_result);
            Assert.Contains("TSSendController.PSendDocumentToEndpoint", l_result);
        }

        [Fact]
        public void ClientProxyContractClient_UsesTheGivenAddress()
        {
            EndpointAddress l_address = new EndpointAddress("http://localhost:8083/ClientProxy.svc");
            // The constructor keeps the given address, and EndpointAddress compares by URI and
            // headers.
            Assert.Equal(l_address, new ClientProxyContractClient(new BasicHttpBinding(), l_address).Endpoint.Address);
        }
    }
}
