// Stand-in for the OIOSI RASP library (dk.gov.oiosi.communication and the party identifier header
// settings): the document goes as the body of a SOAP 1.2 WS-Addressing message over plain HTTP
// (System.ServiceModel), with the message headers and the SenderPartyIdentifier and
// ReceiverPartyIdentifier headers. Signing and encrypting with the credentials are not rebuilt.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using dk.gov.oiosi.raspProfile.extension.wcf.Interceptor.CustomHeader;
using dk.gov.oiosi.security;

namespace dk.gov.oiosi.raspProfile.extension.wcf.Interceptor.CustomHeader
{
    using dk.gov.oiosi.addressing;

    public class PartyIdentifierHeaderSettings
    {
        public PartyIdentifierHeaderSettings(Identifier senderPartyIdentifier, Identifier receiverPartyIdentifier)
        {
            SenderPartyIdentifier = senderPartyIdentifier;
            ReceiverPartyIdentifier = receiverPartyIdentifier;
        }

        public Identifier SenderPartyIdentifier { get; private set; }
        public Identifier ReceiverPartyIdentifier { get; private set; }
    }
}

namespace dk.gov.oiosi.communication
{
    public class OiosiMessage
    {
        private readonly XmlDocument document;

        public OiosiMessage(XmlDocument document)
        {
            this.document = document;
            UbiquitousProperties = new Dictionary<string, object>();
            MessageHeaders = new Dictionary<XmlQualifiedName, MessageHeader>();
            RequestAction = document.DocumentElement.NamespaceURI + "/" + document.DocumentElement.LocalName;
        }

        public Dictionary<string, object> UbiquitousProperties { get; private set; }
        public Dictionary<XmlQualifiedName, MessageHeader> MessageHeaders { get; private set; }
        public string RequestAction { get; set; }

        public XmlReader GetMessageXmlReader()
        {
            return new XmlNodeReader(document.DocumentElement);
        }
    }

    public class Response
    {
        public Response(XmlDocument document)
        {
            Document = document;
        }

        public XmlDocument Document { get; private set; }
    }

    public class Request
    {
        private const string PartyIdentifierNamespace = "http://rep.oio.dk/oiosi.ehandel.gov.dk/xml/schemas/2007/09/01/";
        private readonly Uri endpoint;

        public Request(Uri endpoint, Credentials credentials)
        {
            this.endpoint = endpoint;
        }

        // Sends the message and fills response from the reply; throws on an HTTP error or a SOAP fault.
        public void GetResponse(OiosiMessage message, ref Response response)
        {
            Message l_request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, message.RequestAction, message.GetMessageXmlReader());
            l_request.Headers.To = endpoint;
            foreach (MessageHeader l_header in message.MessageHeaders.Values)
            {
                l_request.Headers.Add(l_header);
            }
            object l_settings;
            if (message.UbiquitousProperties.TryGetValue("partyIdentifierHeaderSettings", out l_settings))
            {
                PartyIdentifierHeaderSettings l_parties = (PartyIdentifierHeaderSettings)l_settings;
                l_request.Headers.Add(MessageHeader.CreateHeader("SenderPartyIdentifier", PartyIdentifierNamespace, l_parties.SenderPartyIdentifier.Value));
                l_request.Headers.Add(MessageHeader.CreateHeader("ReceiverPartyIdentifier", PartyIdentifierNamespace, l_parties.ReceiverPartyIdentifier.Value));
            }

            CustomBinding l_binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8), new HttpTransportBindingElement());
            IChannelFactory<IRequestChannel> l_factory = l_binding.BuildChannelFactory<IRequestChannel>(new BindingParameterCollection());
            try
            {
                l_factory.Open();
                IRequestChannel l_channel = l_factory.CreateChannel(new EndpointAddress(endpoint));
                l_channel.Open();
                Message l_reply = l_channel.Request(l_request);
                if (l_reply.IsFault)
                {
                    throw new FaultException(MessageFault.CreateFault(l_reply, int.MaxValue), l_reply.Headers.Action);
                }
                XmlDocument l_document = new XmlDocument();
                if (!l_reply.IsEmpty)
                {
                    l_document.Load(l_reply.GetReaderAtBodyContents());
                }
                response = new Response(l_document);
                l_channel.Close();
            }
            finally
            {
                l_factory.Abort();
            }
        }
    }
}
