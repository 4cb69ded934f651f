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
