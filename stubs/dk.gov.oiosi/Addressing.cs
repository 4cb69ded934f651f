// Stand-in for the OIOSI RASP library (dk.gov.oiosi.addressing): the identifiers and
// endpoint addresses that TSHandler and TSSendController use.
namespace dk.gov.oiosi.addressing
{
    public abstract class Identifier
    {
        protected Identifier(string keyType, string value)
        {
            KeyType = keyType;
            Value = value;
        }

        public string KeyType { get; private set; }
        public string Value { get; private set; }
    }

    public class IdentifierEan : Identifier { public IdentifierEan(string value) : base("ean", value) { } }
    public class IdentifierCvr : Identifier { public IdentifierCvr(string value) : base("cvr", value) { } }
    public class IdentifierOvt : Identifier { public IdentifierOvt(string value) : base("ovt", value) { } }
    public class IdentifierDuns : Identifier { public IdentifierDuns(string value) : base("duns", value) { } }
    public class IdentifierIban : Identifier { public IdentifierIban(string value) : base("iban", value) { } }
    public class IdentifierP : Identifier { public IdentifierP(string value) : base("p", value) { } }
    public class IdentifierSe : Identifier { public IdentifierSe(string value) : base("se", value) { } }
    public class IdentifierVans : Identifier { public IdentifierVans(string value) : base("vans", value) { } }

    public enum EndpointAddressTypeCode
    {
        http
    }

    public class EndpointAddress
    {
        private readonly string address;

        public EndpointAddress(string address)
        {
            this.address = address;
        }

        public string GetKeyAsString()
        {
            return address;
        }
    }
}
