// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using System.Collections.Generic;
using Net.Pkcs11Interop.Common;

namespace Net.Pkcs11Admin.Configuration
{
    /// <summary>Attribute definitions for subjects and RSA keys.</summary>
    public class Pkcs11AdminConfig
    {
        /// <summary>Creates a configuration with the RSA key definitions and no subject definitions.</summary>
        public Pkcs11AdminConfig()
        {
            DnEntryDefinitions = new DnEntryDefinitions();

            PrivateKeyAttributes = new List<ClassAttribute>
            {
                Key(CKA.CKA_CLASS, (ulong)CKO.CKO_PRIVATE_KEY, false, true),
                Key(CKA.CKA_TOKEN, true, true, true),
                Key(CKA.CKA_PRIVATE, true, true, true),
                Key(CKA.CKA_MODIFIABLE, true, true, true),
                Key(CKA.CKA_LABEL, string.Empty, true, true),
                Key(CKA.CKA_ID, new byte[0], true, true),
                Key(CKA.CKA_KEY_TYPE, (ulong)CKK.CKK_RSA, false, true),
                Key(CKA.CKA_SENSITIVE, true, true, true),
                Key(CKA.CKA_SIGN, true, true, true),
                Key(CKA.CKA_DECRYPT, true, true, true),
                Key(CKA.CKA_EXTRACTABLE, false, false, false),
                Key(CKA.CKA_MODULUS, new byte[0], false, true),
                Key(CKA.CKA_PUBLIC_EXPONENT, new byte[0], false, true),
                Key(CKA.CKA_PRIVATE_EXPONENT, new byte[0], false, true),
                Key(CKA.CKA_PRIME_1, new byte[0], false, true),
                Key(CKA.CKA_PRIME_2, new byte[0], false, true),
                Key(CKA.CKA_EXPONENT_1, new byte[0], false, true),
                Key(CKA.CKA_EXPONENT_2, new byte[0], false, true),
                Key(CKA.CKA_COEFFICIENT, new byte[0], false, true)
            };

            PublicKeyAttributes = new List<ClassAttribute>
            {
                Key(CKA.CKA_CLASS, (ulong)CKO.CKO_PUBLIC_KEY, false, true),
                Key(CKA.CKA_TOKEN, true, true, true),
                Key(CKA.CKA_PRIVATE, false, true, true),
                Key(CKA.CKA_MODIFIABLE, true, true, true),
                Key(CKA.CKA_LABEL, string.Empty, true, true),
                Key(CKA.CKA_ID, new byte[0], true, true),
                Key(CKA.CKA_KEY_TYPE, (ulong)CKK.CKK_RSA, false, true),
                Key(CKA.CKA_VERIFY, true, true, true),
                Key(CKA.CKA_ENCRYPT, true, true, true),
                Key(CKA.CKA_MODULUS, new byte[0], false, true),
                Key(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 0x01, 0x00, 0x01 }, true, true),
                Key(CKA.CKA_MODULUS_BITS, 2048UL, true, false)
            };
        }

        /// <summary>Subject attributes offered for certificate requests.</summary>
        public DnEntryDefinitions DnEntryDefinitions { get; set; }

        /// <summary>RSA private key attribute definitions.</summary>
        public List<ClassAttribute> PrivateKeyAttributes { get; set; }

        /// <summary>RSA public key attribute definitions.</summary>
        public List<ClassAttribute> PublicKeyAttributes { get; set; }

        /// <summary>A key attribute definition; for keys CreateSetByDefault equals GeneratePfxSetByDefault.</summary>
        private static ClassAttribute Key(CKA type, object defaultValue, bool generate, bool generatePfx)
        {
            return new ClassAttribute(type, defaultValue, generatePfx, generate, generatePfx);
        }
    }

    /// <summary>Subject attribute definitions keyed by OID, in insertion order.</summary>
    public class DnEntryDefinitions : Dictionary<string, DnEntryDefinition>
    {
    }

    /// <summary>One subject attribute: its name, OID and string type.</summary>
    public class DnEntryDefinition
    {
        /// <summary>Display name, e.g. "commonName".</summary>
        public string Name { get; set; }

        /// <summary>Attribute type OID, e.g. "2.5.4.3".</summary>
        public string Oid { get; set; }

        /// <summary>How the value is encoded.</summary>
        public DnEntryValueType ValueType { get; set; }
    }

    /// <summary>ASN.1 string type of a subject attribute value.</summary>
    public enum DnEntryValueType
    {
        PrintableString,
        Utf8String
    }
}
