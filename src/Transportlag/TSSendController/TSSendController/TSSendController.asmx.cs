/*
 * Sends an XML business document to a remote endpoint as a secured OIOSI message and reports the
 * outcome as a string. SendDocumentToEndpoint rejects null or empty input, then hands off to
 * PSendDocumentToEndpoint. That method reads routing fields from the parameter XML, looks up the
 * recipient certificate over LDAP and checks it with OCSP. It pairs that certificate with a client
 * certificate from the local machine store, builds the message with party and tracking headers,
 * and sends it. Each step appends a marker to TraceIt so that an error message shows how far
 * processing got.
 */
using System;
using System.Web.Services;
using System.Xml;

using dk.gov.oiosi;
using dk.gov.oiosi.security;
using dk.gov.oiosi.security.oces;
using dk.gov.oiosi.security.ldap;
using dk.gov.oiosi.security.lookup;
using dk.gov.oiosi.security.revocation.ocsp;
using dk.gov.oiosi.security.revocation;
using dk.gov.oiosi.addressing;
using dk.gov.oiosi.communication;

using System.Security.Cryptography.X509Certificates;

using dk.gov.oiosi.configuration;
using dk.gov.oiosi.raspProfile.@extension.wcf.Interceptor.CustomHeader;

using System.ServiceModel.Channels;

using talrenix.dk.Transportlag.TSHandler;


namespace talrenix.dk.Transportlag.TSSendController
{
    [WebService(Namespace = "http://talrenix.dk.Transportlag.TSSendController/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class TSSendController : System.Web.Services.WebService
    {
        private string ClassName = "TSSendController";
        private string MethodName = "";
        /// <summary>
        /// Grows as a slash-separated trail of step names, e.g. "Start/Get InputParameter/Set
        /// Endpoint Certificate Subject" when subject parsing fails; the catch blocks embed it in
        /// the returned error text.
        /// </summary>
        private string TraceIt = "Start";
        /// <summary>
        /// Stays empty unless a failure is caught, so an empty return value means the send
        /// completed without an exception.
        /// </summary>
        private string returnMessage = "";
        /// <summary>
        /// Supplies the parameter-XML field reads, the configuration values and the error
        /// formatting used below.
        /// </summary>
        private Handler handler = new Handler();

        public TSSendController()
        {
        }

        #region SendDocumentToEndpoint
        /// <summary>
        /// The description renders as HTML on the service help page; besides the fields listed, the
        /// method also reads a ToKeyType node that selects the recipient identifier kind.
        /// </summary>
        [WebMethod(Description = "<b>Send</b> a XML Document to an Endpoint using OIOSIMessage.<br><br>" +
            "<table style='background-color: #e5e5cc;'><tr>" +
            "<td><b>inputParameter:</b><br>&lt;TSRoot&gt;<br>" +
            "&nbsp;&nbsp;&lt;FromEANNumber /&gt;<br>" +
            "&nbsp;&nbsp;&lt;ToEANNumber /&gt;<br>" +
            "&nbsp;&nbsp;&lt;Type /&gt;<br>" +
            "&nbsp;&nbsp;&lt;ToEndpoint /&gt;<br>" +
            "&nbsp;&nbsp;&lt;Certificate /&gt;<br>" +
            "&nbsp;&nbsp;&lt;ClientCertificateSerialNo /&gt;<br>" +
            "&nbsp;&nbsp;&lt;TrackingId /&gt;<br>" +
            "&lt;/TSRoot&gt;</td>" +
            "<td><b>SendDocumentToEndpoint Result string:</b><br>Blank (Ok) or some error message" + 
            "<br><br><br><br><br><br>" +
            "<br><br><br>" +
            "</td></tr></table><br>")]

        public string SendDocumentToEndpoint(XmlDocument inputParameter, string TheDocument)
        {
            // Recorded before validation so that both error-formatting paths in
            // PSendDocumentToEndpoint can name the method.
            MethodName = "SendDocumentToEndpoint";

            // Input problems are reported as "ERROR - ..." strings rather than thrown, matching
            // the method's string-result contract.
            if (inputParameter == null)
            {
                return "ERROR - inputParameter is null";
            }

            if (TheDocument == null)
            {
                return "ERROR - TheDocument is null";
            }

            // An empty document is rejected here because LoadXml further on would throw on it.
            if (TheDocument == "")
            {
                return "ERROR - TheDocument is empty";
            }

            return PSendDocumentToEndpoint(inputParameter, TheDocument);
        }
        #endregion

        #region PSendDocumentToEndpoint
        /// <summary>
        /// Does the real work; every exception except send failures ends in the outer catch, which
        /// turns it into the returned message.
        /// </summary>
        protected string PSendDocumentToEndpoint(XmlDocument inputParameter, string TheDocument)
        {
            XmlDocument xmlDocumentRequestIn = new XmlDocument();
            XmlDocument xmlDocumentResponseIn = new XmlDocument();

            OiosiMessage oiosiMessage = null;
            Request request = null;

            string ReceiptFromEanNumber = "";
            string ReceiptToEanNumber = "";
            string ReceiptToKeyType = "";

            string ReceiptType = "";
            string ReceiptToEndpoint = "";
            string ReceiptTrackingId = "";

            string ReceiptClientCertificateSerialNo = ""; //Klient selskabets Funktionscertifikat
            string ReceiptCertificate = "";

            try
            {
                TraceIt += "/Get InputParameter";
                // Every routing value comes from a named node in inputParameter; ToEANNumber
                // carries the recipient key whatever type ToKeyType names.
                ReceiptFromEanNumber = handler.XMLHandler_GetInfo(inputParameter, "Node", "FromEANNumber");

                // OIOSI version med ToEanNumber
                ReceiptToEanNumber = handler.XMLHandler_GetInfo(inputParameter, "Node", "ToEANNumber");
                ReceiptToKeyType = handler.XMLHandler_GetInfo(inputParameter, "Node", "ToKeyType");

                ReceiptType = handler.XMLHandler_GetInfo(inputParameter, "Node", "Type");
                ReceiptToEndpoint = handler.XMLHandler_GetInfo(inputParameter, "Node", "ToEndpoint");
                ReceiptCertificate = handler.XMLHandler_GetInfo(inputParameter, "Node", "Certificate");
                ReceiptClientCertificateSerialNo = handler.XMLHandler_GetInfo(inputParameter, "Node", "ClientCertificateSerialNo");
                ReceiptTrackingId = handler.XMLHandler_GetInfo(inputParameter, "Node", "TrackingId");

                TraceIt += "/Set Endpoint Certificate Subject";
                // The Certificate field holds a certificate subject string, which becomes the LDAP
                // search key for the recipient certificate.
                CertificateSubject certificateSubject = new CertificateSubject(ReceiptCertificate);

                TraceIt += "/LDAP Setttings";
                LdapSettings ldapSettings = new LdapSettings();
                ldapSettings.Host = handler.CONFIGHandler_GetKeyValue("LdapHost");
                // Convert.ToInt16 limits LDAP timeout and port to 32767; a configured timeout of
                // "40000" throws OverflowException and ends in the outer catch.
                ldapSettings.ConnectionTimeoutMsec = Convert.ToInt16(handler.CONFIGHandler_GetKeyValue("LdapTimeout"));
                ldapSettings.Port = Convert.ToInt16(handler.CONFIGHandler_GetKeyValue("LdapPort"));

                // Only one match is requested, and both search timeouts reuse the connection
                // timeout.
                ldapSettings.MaxResults = 1;
                ldapSettings.SearchClientTimeoutMsec = ldapSettings.ConnectionTimeoutMsec;
                ldapSettings.SearchServerTimeoutMsec = ldapSettings.ConnectionTimeoutMsec;

                TraceIt += "/Get Endpoint Certificate LDAP";
                ICertificateLookup ldapCertificateLookup = new LdapCertificateLookup(ldapSettings);

                TraceIt += "/Get Endpoint Certificate OCES";
                // The certificate found here is the one checked by OCSP and used as the endpoint
                // half of the credentials.
                X509Certificate2 _x509Certificate2 = ldapCertificateLookup.GetCertificate(certificateSubject);
                TraceIt += "/RASPConfigPath:" + ConfigurationHandler.ConfigFilePath;

                TraceIt += "/Subject";
                // The subject serial number and the configured function-certificate subject key
                // are only added to the trace, as diagnostics.
                CertificateSubject _certificateSubject = new CertificateSubject(_x509Certificate2.Subject);
                TraceIt += "/" + _certificateSubject.SerialNumberValue;

                OcesX509CertificateConfig _ocesX509CertificateConfig = ConfigurationHandler.GetConfigurationSection<OcesX509CertificateConfig>();
                TraceIt += "/_config/" + _ocesX509CertificateConfig.FunctionCertificateSubjetKey.SubjectKeyString;

                TraceIt += "/New OcesX509Certificate";
                OcesX509Certificate ocesX509Certificate_Endpoint = new OcesX509Certificate(_x509Certificate2);

                TraceIt += "/Check Endpoint OCSP Status";
                OcspConfig ocspConfig = new OcspConfig();
                // Unlike the LDAP settings, the OCSP timeout is parsed as a 32-bit integer.
                ocspConfig.DefaultTimeoutMsec = Convert.ToInt32(handler.CONFIGHandler_GetKeyValue("OcspTimeout"));
                OcspLookup ocspLookup = new OcspLookup(ocspConfig);
                RevocationResponse revocationResponse = ocspLookup.CheckCertificate(_x509Certificate2);
                // A certificate the OCSP check does not report as valid stops processing before
                // anything is sent; the outer catch formats this exception.
                if (!revocationResponse.IsValid)
                {
                    throw new Exception("Certifikatet er spærret");
                }

                TraceIt += "/Get Client Certificate";
                StoreName storeName = StoreName.My;
                StoreLocation storeLocation = StoreLocation.LocalMachine;
                X509Store store = new X509Store(storeName, storeLocation); 
                store.Open(OpenFlags.ReadOnly);
                TraceIt += "/Get Client Certificate OCES";
                // With validOnly set to true, only certificates that pass validation match; if
                // none has the given serial number, indexing [0] throws and the trace ends at
                // "/Get Client Certificate OCES".
                X509Certificate2 WindowsCertificate = store.Certificates.Find(X509FindType.FindBySerialNumber, ReceiptClientCertificateSerialNo, true)[0];
                OcesX509Certificate ocesX509Certificate_Client = new OcesX509Certificate(WindowsCertificate);

                TraceIt += "/Set Credentials";
                // Combines the local client certificate and the looked-up recipient certificate
                // into the credentials used by the request.
                Credentials storedClientCertificatesCredentials = new Credentials(ocesX509Certificate_Client, ocesX509Certificate_Endpoint);

                TraceIt += "/Load XmlDocument";
                // With no resolver, LoadXml does not fetch external resources such as DTDs that
                // the document references.
                xmlDocumentRequestIn.XmlResolver = null;
                xmlDocumentRequestIn.LoadXml(TheDocument);

                TraceIt += "/New OiosiMessage";
                oiosiMessage = new OiosiMessage(xmlDocumentRequestIn);

                TraceIt += "/New PartyIdentifierHeaderSettings";
                string key = "partyIdentifierHeaderSettings";
                Identifier fromIidentifier = new IdentifierEan(ReceiptFromEanNumber);
                Identifier toIidentifier;

                // Matching is case-sensitive, and any other value, including an empty string or
                // "cvr" in lower case, falls to the default EAN identifier.
                switch (ReceiptToKeyType)
                {
                    case "EAN":
                        toIidentifier = new IdentifierEan(ReceiptToEanNumber);
                        break;
                    case "CVR":
                        toIidentifier = new IdentifierCvr(ReceiptToEanNumber);
                        break;
                    case "OVT":
                        toIidentifier = new IdentifierOvt(ReceiptToEanNumber);
                        break;
                    case "DUNS":
                        toIidentifier = new IdentifierDuns(ReceiptToEanNumber);
                        break;
                    case "IBAN":
                        toIidentifier = new IdentifierIban(ReceiptToEanNumber);
                        break;
                    case "P":
                        toIidentifier = new IdentifierP(ReceiptToEanNumber);
                        break;

                    case "SE":
                        toIidentifier = new IdentifierSe(ReceiptToEanNumber);
                        break;
                    case "VANS":
                        toIidentifier = new IdentifierVans(ReceiptToEanNumber);
                        break;
                    default:
                        toIidentifier = new IdentifierEan(ReceiptToEanNumber);
                        break;
                }

                PartyIdentifierHeaderSettings partyIdentifierHeaderSettings =
                    new PartyIdentifierHeaderSettings(fromIidentifier, toIidentifier);

                // The party identifiers travel with the message as a property under the key set
                // above.
                oiosiMessage.UbiquitousProperties[key] = partyIdentifierHeaderSettings;

                TraceIt += "/Add MessageHeader";
                // The tracking id from the parameters becomes the value of a MessageIdentifier
                // header, which is registered under its qualified name.
                XmlQualifiedName messageHeader = new XmlQualifiedName("MessageIdentifier", "http://rep.oio.dk/oiosi.ehandel.gov.dk/xml/schemas/2007/09/01/");
                MessageHeader header = MessageHeader.CreateHeader(messageHeader.Name, messageHeader.Namespace, ReceiptTrackingId);
                oiosiMessage.MessageHeaders.Add(messageHeader, header);

                TraceIt += "/Get wcfMessage";
                XmlReader messageXmlReader = oiosiMessage.GetMessageXmlReader();
                Message.CreateMessage(MessageVersion.Soap12WSAddressing10, oiosiMessage.RequestAction, messageXmlReader);

                TraceIt += "/Set Endpoint Url";
                // A missing or relative ToEndpoint value makes the Uri constructor throw, which
                // the outer catch reports.
                Uri toUri = new Uri(ReceiptToEndpoint);

                TraceIt += "/New Request";
                Response oiosiResponse = null;
                request = new Request(toUri, storedClientCertificatesCredentials);

                // Send failures are caught here so that they yield the detailed message below
                // instead of going through the handler's formatting.
                try
                {
                    TraceIt += "/Get Response";
                    request.GetResponse(oiosiMessage, ref oiosiResponse);
                }
                catch (Exception responseException)
                {
                    // Builds the error text from the exception type, message, inner exception,
                    // full ToString and stack trace.
                    returnMessage = "ExceptionType: " + responseException.GetType().ToString() +
                        " Message: " + responseException.Message +
                        " InnerEx: " + responseException.InnerException +
                        " ToString: " + responseException.ToString() +
                        " Trace: " + responseException.StackTrace;
                }

                // Reached both after a successful send and after a caught send failure.
                TraceIt += "/End";
            }
            catch (Exception e)
            {
                // The handler formats the error from class, method, trace and exception text; an
                // empty result triggers the built-in fallback format.
                returnMessage = handler.ERRORHandler_ErrorMessage(ClassName, MethodName, TraceIt, e.Message + e.StackTrace);
                if (returnMessage == "")
                {
                    returnMessage = ClassName + "." + MethodName + " Message: " + e.Message + e.StackTrace + " TraceIt: " + TraceIt;
                }
            }

            // Either empty, or the text from whichever catch block ran last.
            return returnMessage;

        }
        #endregion
    }

}
