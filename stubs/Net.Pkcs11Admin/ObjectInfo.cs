// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

namespace Net.Pkcs11Admin
{
    /// <summary>A private or public key found on the token.</summary>
    public class Pkcs11KeyInfo
    {
        internal Pkcs11KeyInfo(ulong ckaClass, byte[] ckaId, string ckaLabel)
        {
            CkaClass = ckaClass;
            CkaId = ckaId;
            CkaLabel = ckaLabel;
        }

        /// <summary>CKA_CLASS (CKO_PRIVATE_KEY = 3, CKO_PUBLIC_KEY = 2).</summary>
        public ulong CkaClass { get; }

        /// <summary>CKA_ID, empty when the key has none.</summary>
        public byte[] CkaId { get; }

        /// <summary>CKA_LABEL, empty when the key has none.</summary>
        public string CkaLabel { get; }
    }

    /// <summary>A certificate found on the token.</summary>
    public class Pkcs11CertificateInfo
    {
        internal Pkcs11CertificateInfo(string ckaLabel, byte[] ckaId, byte[] ckaValue, string subject)
        {
            CkaLabel = ckaLabel;
            CkaId = ckaId;
            CkaValue = ckaValue;
            Subject = subject;
        }

        /// <summary>CKA_LABEL, empty when the object has none.</summary>
        public string CkaLabel { get; }

        /// <summary>CKA_ID, empty when the object has none.</summary>
        public byte[] CkaId { get; }

        /// <summary>CKA_VALUE: the DER certificate.</summary>
        public byte[] CkaValue { get; }

        /// <summary>Subject as X.500 text, or null when CKA_VALUE is not an X.509 certificate.</summary>
        public string Subject { get; }
    }
}
