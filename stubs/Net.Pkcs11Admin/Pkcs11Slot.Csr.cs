// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using System;
using System.Collections.Generic;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;

namespace Net.Pkcs11Admin
{
    public partial class Pkcs11Slot
    {
        /// <summary>
        /// Builds a PKCS#10 request signed on the token by privateKey.
        /// When publicKey is null the public key with the same CKA_ID is used.
        /// </summary>
        public void GenerateCsr(Pkcs11KeyInfo privateKey, Pkcs11KeyInfo publicKey, DnEntry[] dnEntries, HashAlgorithm hashAlgorithm, out string subject, out byte[] csr)
        {
            BuildCsr(privateKey, publicKey, dnEntries, new DerSet(), out subject, out csr);
        }

        /// <summary>As GenerateCsr, with an extensionRequest for subjectAltName rfc822Name = email.</summary>
        public void GenerateCsrSAN(Pkcs11KeyInfo privateKey, Pkcs11KeyInfo publicKey, DnEntry[] dnEntries, string email, HashAlgorithm hashAlgorithm, out string subject, out byte[] csr)
        {
            var extensions = new X509ExtensionsGenerator();
            extensions.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.Rfc822Name, email)));
            var extensionRequest = new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate()));
            BuildCsr(privateKey, publicKey, dnEntries, new DerSet(extensionRequest), out subject, out csr);
        }

        private void BuildCsr(Pkcs11KeyInfo privateKey, Pkcs11KeyInfo publicKey, DnEntry[] dnEntries, Asn1Set attributes, out string subject, out byte[] csr)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }
            byte[] publicKeyId = publicKey != null ? publicKey.CkaId : privateKey.CkaId;
            IObjectHandle publicHandle = FindSingle(CKO.CKO_PUBLIC_KEY, publicKeyId);
            IObjectHandle privateHandle = FindSingle(CKO.CKO_PRIVATE_KEY, privateKey.CkaId);

            List<IObjectAttribute> rsa = Session.GetAttributeValue(publicHandle, new List<CKA> { CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT });
            var rsaKey = new RsaPublicKeyStructure(new BigInteger(1, rsa[0].GetValueAsByteArray()), new BigInteger(1, rsa[1].GetValueAsByteArray()));
            var keyInfo = new SubjectPublicKeyInfo(new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance), rsaKey);

            X509Name name = BuildName(dnEntries);
            var requestInfo = new CertificationRequestInfo(name, keyInfo, attributes);

            IMechanism signMechanism = Pkcs11Admin.Instance.Factories.MechanismFactory.Create(CKM.CKM_SHA256_RSA_PKCS);
            byte[] signature = Session.Sign(signMechanism, privateHandle, requestInfo.GetDerEncoded());

            var request = new CertificationRequest(requestInfo, new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha256WithRsaEncryption, DerNull.Instance), new DerBitString(signature));
            subject = name.ToString();
            csr = request.GetDerEncoded();
        }

        /// <summary>
        /// The subject name with one RDN per entry, in the given order.
        /// Country (2.5.4.6) is always a PrintableString.
        /// </summary>
        private static X509Name BuildName(DnEntry[] dnEntries)
        {
            var rdns = new Asn1EncodableVector();
            foreach (DnEntry entry in dnEntries)
            {
                string value = entry.Value ?? string.Empty;
                Asn1Encodable encoded;
                if (entry.Definition.ValueType == DnEntryValueType.PrintableString || entry.Definition.Oid == "2.5.4.6")
                {
                    encoded = new DerPrintableString(value, true);
                }
                else
                {
                    encoded = new DerUtf8String(value);
                }
                rdns.Add(new DerSet(new DerSequence(new DerObjectIdentifier(entry.Definition.Oid), encoded)));
            }
            return X509Name.GetInstance(new DerSequence(rdns));
        }

        private IObjectHandle FindSingle(CKO objectClass, byte[] ckaId)
        {
            List<IObjectHandle> found = FindObjects(objectClass, ckaId ?? new byte[0]);
            if (found.Count == 0)
            {
                throw new InvalidOperationException("No " + objectClass + " with CKA_ID " + BitConverter.ToString(ckaId ?? new byte[0]) + " on the token.");
            }
            return found[0];
        }
    }
}
