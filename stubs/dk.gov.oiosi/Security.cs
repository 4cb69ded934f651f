// Stand-in for the OIOSI RASP library (dk.gov.oiosi.security): a certificate subject
// distinguished name (RDNs split at , and +), e.g. "CN=..., SERIALNUMBER=CVR:12345678-FID:1234, O=..., C=DK".
namespace dk.gov.oiosi.security
{
    public class CertificateSubject
    {
        public CertificateSubject(string subjectString)
        {
            SubjectString = subjectString;
            SerialNumberValue = "";
            foreach (string l_part in subjectString.Split(',', '+'))
            {
                string[] l_pair = l_part.Split(new char[] { '=' }, 2);
                if (l_pair.Length == 2 && l_pair[0].Trim().ToUpper() == "SERIALNUMBER")
                {
                    SerialNumberValue = l_pair[1].Trim();
                }
            }
        }

        public string SubjectString { get; private set; }
        public string SerialNumberValue { get; private set; }
    }
}

namespace dk.gov.oiosi.security
{
    using dk.gov.oiosi.security.oces;

    public class Credentials
    {
        public Credentials(OcesX509Certificate client, OcesX509Certificate server)
        {
            Client = client;
            Server = server;
        }

        public OcesX509Certificate Client { get; private set; }
        public OcesX509Certificate Server { get; private set; }
    }
}

namespace dk.gov.oiosi.security.oces
{
    using System.Security.Cryptography.X509Certificates;

    public class OcesX509Certificate
    {
        public OcesX509Certificate(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; private set; }
    }

    // The section <OcesX509CertificateConfig> of the RASP configuration file.
    public class OcesX509CertificateConfig
    {
        public OcesX509CertificateSubjectKey FunctionCertificateSubjetKey { get; set; }
    }

    public class OcesX509CertificateSubjectKey
    {
        public string SubjectKeyString { get; set; }
    }
}

namespace dk.gov.oiosi.security.lookup
{
    using System.Security.Cryptography.X509Certificates;

    public interface ICertificateLookup
    {
        X509Certificate2 GetCertificate(CertificateSubject subject);
    }
}

namespace dk.gov.oiosi.security.ldap
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using dk.gov.oiosi.security.lookup;
    using Novell.Directory.Ldap;

    public class LdapSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public int ConnectionTimeoutMsec { get; set; }
        public int MaxResults { get; set; }
        public int SearchClientTimeoutMsec { get; set; }
        public int SearchServerTimeoutMsec { get; set; }
    }

    // Reads userCertificate;binary from the directory entry whose DN is the certificate subject.
    public class LdapCertificateLookup : ICertificateLookup
    {
        private readonly LdapSettings settings;

        public LdapCertificateLookup(LdapSettings settings)
        {
            this.settings = settings;
        }

        public X509Certificate2 GetCertificate(CertificateSubject subject)
        {
            LdapConnection l_connection = new LdapConnection();
            try
            {
                l_connection.Connect(settings.Host, settings.Port);
                LdapSearchConstraints l_constraints = new LdapSearchConstraints();
                l_constraints.MaxResults = settings.MaxResults;
                l_constraints.TimeLimit = settings.SearchClientTimeoutMsec;
                l_constraints.ServerTimeLimit = settings.SearchServerTimeoutMsec / 1000;
                LdapEntry l_entry = l_connection.Read(subject.SubjectString, new string[] { "userCertificate;binary" }, l_constraints);
                LdapAttribute l_certificate = l_entry == null ? null : l_entry.getAttribute("userCertificate;binary");
                if (l_certificate == null)
                {
                    throw new Exception("No certificate in the directory for " + subject.SubjectString);
                }
                return new X509Certificate2((byte[])(Array)l_certificate.ByteValue);
            }
            catch (LdapException ex)
            {
                throw new Exception("No certificate in the directory for " + subject.SubjectString + ": " + ex.LdapErrorMessage + " " + ex.Message, ex);
            }
            finally
            {
                if (l_connection.Connected) l_connection.Disconnect();
            }
        }
    }
}

namespace dk.gov.oiosi.security.revocation
{
    public class RevocationResponse
    {
        public bool IsValid { get; set; }
    }
}

namespace dk.gov.oiosi.security.revocation.ocsp
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Ocsp;
    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.X509.Extension;
    using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

    public class OcspConfig
    {
        public int DefaultTimeoutMsec { get; set; }
    }

    // Asks the OCSP responder named in the certificate's AIA extension; the issuer comes from the certificate's chain.
    public class OcspLookup
    {
        private readonly OcspConfig config;

        public OcspLookup(OcspConfig config)
        {
            this.config = config;
        }

        public RevocationResponse CheckCertificate(X509Certificate2 certificate)
        {
            X509CertificateParser l_parser = new X509CertificateParser();
            X509Certificate l_certificate = l_parser.ReadCertificate(certificate.RawData);
            X509Chain l_chain = new X509Chain();
            l_chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            l_chain.Build(certificate);
            if (l_chain.ChainElements.Count < 2)
            {
                throw new Exception("The issuer of " + certificate.Subject + " is not known");
            }
            X509Certificate l_issuer = l_parser.ReadCertificate(l_chain.ChainElements[1].Certificate.RawData);

            AuthorityInformationAccess l_access = AuthorityInformationAccess.GetInstance(X509ExtensionUtilities.FromExtensionValue(l_certificate.GetExtensionValue(X509Extensions.AuthorityInfoAccess)));
            string l_responder = l_access.GetAccessDescriptions().Where(a => a.AccessMethod.Equals(AccessDescription.IdADOcsp))
                .Select(a => ((IAsn1String)a.AccessLocation.Name).GetString()).First();

            OcspReqGenerator l_request = new OcspReqGenerator();
            l_request.AddRequest(new CertificateID(CertificateID.HashSha1, l_issuer, l_certificate.SerialNumber));
            HttpClient l_http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(config.DefaultTimeoutMsec) };
            l_http.DefaultRequestHeaders.ExpectContinue = false;
            ByteArrayContent l_content = new ByteArrayContent(l_request.Generate().GetEncoded());
            l_content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/ocsp-request");
            HttpResponseMessage l_answer = l_http.PostAsync(l_responder, l_content).Result;
            l_answer.EnsureSuccessStatusCode();
            OcspResp l_response = new OcspResp(l_answer.Content.ReadAsByteArrayAsync().Result);
            if (l_response.Status != OcspRespStatus.Successful)
            {
                throw new Exception("OCSP responder " + l_responder + " answered status " + l_response.Status);
            }
            BasicOcspResp l_basic = (BasicOcspResp)l_response.GetResponseObject();
            if (!l_basic.Verify(l_issuer.GetPublicKey()))
            {
                throw new Exception("The OCSP answer from " + l_responder + " is not signed by the issuer");
            }
            return new RevocationResponse { IsValid = l_basic.Responses[0].GetCertStatus() == CertificateStatus.Good };
        }
    }
}
