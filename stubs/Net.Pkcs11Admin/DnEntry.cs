// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using Net.Pkcs11Admin.Configuration;

namespace Net.Pkcs11Admin
{
    /// <summary>One attribute of a certificate request subject.</summary>
    public class DnEntry
    {
        /// <summary>Creates an entry for the definition with the value.</summary>
        public DnEntry(DnEntryDefinition definition, string value)
        {
            Definition = definition;
            Value = value;
        }

        /// <summary>Which attribute (OID and string type).</summary>
        public DnEntryDefinition Definition { get; }

        /// <summary>The attribute value.</summary>
        public string Value { get; }
    }

    /// <summary>Hash used to sign a certificate request (with RSA PKCS#1 v1.5); the program uses SHA256 alone.</summary>
    public enum HashAlgorithm
    {
        SHA256
    }
}
