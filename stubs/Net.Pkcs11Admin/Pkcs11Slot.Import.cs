// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;

namespace Net.Pkcs11Admin
{
    public partial class Pkcs11Slot
    {
        /// <summary>Template for an X.509 certificate object without CKA_ID. Nothing is created.</summary>
        public List<Tuple<IObjectAttribute, ClassAttribute>> ImportCertificate(string fileName, byte[] der)
        {
            return CertificateTemplate(fileName, der, null);
        }

        /// <summary>Template for a signing certificate linked to its key by ckaId. Nothing is created.</summary>
        public List<Tuple<IObjectAttribute, ClassAttribute>> ImportSignCertificate(string fileName, byte[] der, byte[] ckaId)
        {
            return CertificateTemplate(fileName, der, ckaId);
        }

        /// <summary>Template for a PFX certificate linked to its key by ckaId. Nothing is created.</summary>
        public List<Tuple<IObjectAttribute, ClassAttribute>> ImportPfxCER(string fileName, byte[] der, byte[] ckaId)
        {
            return CertificateTemplate(fileName, der, ckaId);
        }

        /// <summary>Same as ImportPfxCER (kept for the SafeNet code path).</summary>
        public List<Tuple<IObjectAttribute, ClassAttribute>> ImportPfxCERSafeNet(string fileName, byte[] der, byte[] ckaId)
        {
            return CertificateTemplate(fileName, der, ckaId);
        }

        /// <summary>Same as ImportPfxCER (kept for the mToken code path).</summary>
        public List<Tuple<IObjectAttribute, ClassAttribute>> ImportPfxCERmToken(string fileName, byte[] der, byte[] ckaId)
        {
            return CertificateTemplate(fileName, der, ckaId);
        }

        /// <summary>
        /// Builds the certificate object template; every entry has CreateSetByDefault set.
        /// The certificate may be DER or PEM; CKA_VALUE is always its DER.
        /// </summary>
        private static List<Tuple<IObjectAttribute, ClassAttribute>> CertificateTemplate(string fileName, byte[] der, byte[] ckaId)
        {
            X509Certificate certificate = new X509CertificateParser().ReadCertificate(der);
            if (certificate == null)
            {
                throw new ArgumentException("No certificate found in the data.", nameof(der));
            }
            X509CertificateStructure structure = certificate.CertificateStructure;

            var template = new List<Tuple<IObjectAttribute, ClassAttribute>>();
            Add(template, CKA.CKA_CLASS, (ulong)CKO.CKO_CERTIFICATE);
            Add(template, CKA.CKA_CERTIFICATE_TYPE, (ulong)CKC.CKC_X_509);
            Add(template, CKA.CKA_TOKEN, true);
            Add(template, CKA.CKA_PRIVATE, false);
            Add(template, CKA.CKA_LABEL, fileName ?? string.Empty);
            if (ckaId != null)
            {
                Add(template, CKA.CKA_ID, ckaId);
            }
            Add(template, CKA.CKA_SUBJECT, structure.Subject.GetEncoded());
            Add(template, CKA.CKA_ISSUER, structure.Issuer.GetEncoded());
            Add(template, CKA.CKA_SERIAL_NUMBER, structure.SerialNumber.GetEncoded());
            Add(template, CKA.CKA_VALUE, certificate.GetEncoded());
            return template;
        }

        private static void Add(List<Tuple<IObjectAttribute, ClassAttribute>> template, CKA type, object value)
        {
            var definition = new ClassAttribute(type, value, true, false, false);
            template.Add(Tuple.Create(StringUtils.CreateAttribute((ulong)type, value), definition));
        }
    }
}
